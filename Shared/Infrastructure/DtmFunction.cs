/*
 * A value type holding a function's id, name and description. Its factory methods copy these three
 * values into FDT UI functions, command functions and static function descriptions. The private
 * converters copy argument and protocol sequences into new FdtList instances and return null for a
 * null sequence, so an omitted optional list becomes a null property rather than an empty one.
 * CreateNewStaticFunction instead rejects null for all three of its sequences.
 */
namespace Shared.Infrastructure
{

    using System.Collections.Generic;
    using System.Linq;
    using Fdt;
    using Fdt.Dtm.Functions;

    public struct DtmFunction
    {
        // Provide constructor as needed
        public DtmFunction(int id, string name, string description)
            : this()
        {
            // The ": this()" initializer zeroes the struct first. That is what allows these
            // auto-properties with private setters to be assigned in a struct constructor.
            Id = id;
            Name = name;
            Description = description;
        }

        /// <summary>
        /// The private setters make values immutable outside the constructor. default(DtmFunction)
        /// has Id 0 and a null Name and Description.
        /// </summary>
        public int Id { get; private set; }
        public string Name { get; private set; }
        public string Description { get; private set; }

        public UiFunction CreateNewUiFunction(bool enabled = true, bool visible = true)
        {
            // The fourth argument receives !visible. For example, the default visible = true
            // passes false, and visible: false passes true.
            return new UiFunction(Id, Name, enabled, !visible)
            {
                Descriptor = Description
            };
        }

        /// <summary>
        /// Same as the overload above, but it also sets ApplicationId.
        /// </summary>
        public UiFunction CreateNewUiFunction(ApplicationId applicationId, bool enabled = true, bool visible = true)
        {
            return new UiFunction(Id, Name, enabled, !visible)
            {
                ApplicationId = applicationId,
                Descriptor = Description
            };
        }

        /// <summary>
        /// A null parameter sequence leaves Parameters null rather than setting an empty list.
        /// </summary>
        public UiFunction CreateNewUiFunction(IEnumerable<ExecutableFunctionArgumentDescription> parameters, bool enabled = true, bool visible = true)
        {
            return new UiFunction(Id, Name, enabled, !visible)
            {
                Parameters = ToFunctionArgumentDescriptionList(parameters),
                Descriptor = Description
            };
        }

        public CommandFunction CreateNewCommandFunction(
            IEnumerable<ExecutableFunctionArgumentDescription> inputParameters = null,
            IEnumerable<ExecutableFunctionArgumentDescription> resultParameters = null,
            ApplicationId? applicationId = null, bool enabled = true, bool visible = true)
        {
            // Every argument is optional. Omitting them gives a null ApplicationId and null input
            // and output argument lists, with the same inverted visibility flag.
            return new CommandFunction(Id, Name, enabled, !visible)
            {
                ApplicationId = applicationId,
                Descriptor = Description,
                InputArguments = ToFunctionArgumentDescriptionList(inputParameters),
                OutputArguments = ToFunctionArgumentDescriptionList(resultParameters)
            };
        }


        public StaticFunctionDescription CreateNewStaticFunction(IEnumerable<StaticFunctionArgumentDescription> inputParameters, IEnumerable<StaticFunctionArgumentDescription> resultParameters, IEnumerable<BusCategory> protocols, ApplicationId? applicationId = null)
        {
            if (inputParameters == null)
            {
                throw new System.ArgumentNullException("inputParameters");
            }

            if (resultParameters == null)
            {
                throw new System.ArgumentNullException("resultParameters");
            }

            if (protocols == null)
            {
                throw new System.ArgumentNullException("protocols");
            }

            // Every static function description gets this same single SemanticInfo with fixed
            // strings.
            var semanticInfo = new SemanticInfo("AppDomain", "SemanticId");

            return new StaticFunctionDescription
            {
                ApplicationId = applicationId,
                Descriptor = Description,
                FunctionId = Id,
                Label = Name,
                ProtocolIds = ToBusCategoryList(protocols),
                InputParameters = ToFunctionArgumentDescriptionList(inputParameters),
                ReturnParameters = ToFunctionArgumentDescriptionList(resultParameters),
                SemanticInfos = new FdtList<SemanticInfo>(semanticInfo),
            };
        }

        /// <summary>
        /// The typed range variable in the query casts each element to FunctionArgumentDescription.
        /// An element that is not of that type throws InvalidCastException while AddRange
        /// enumerates the sequence.
        /// </summary>
        private static FdtList<FunctionArgumentDescription> ToFunctionArgumentDescriptionList(IEnumerable<ExecutableFunctionArgumentDescription> source)
        {
            if (source == null)
            {
                return null;
            }

            var result = new FdtList<FunctionArgumentDescription>();
            result.AddRange(from FunctionArgumentDescription item in source select item);
            return result;
        }

        /// <summary>
        /// Overload for static function arguments, with the same null handling and the same
        /// per-element cast.
        /// </summary>
        private static FdtList<FunctionArgumentDescription> ToFunctionArgumentDescriptionList(IEnumerable<StaticFunctionArgumentDescription> source)
        {
            if (source == null)
            {
                return null;
            }

            var result = new FdtList<FunctionArgumentDescription>();
            result.AddRange(from FunctionArgumentDescription item in source select item);
            return result;
        }

        private static FdtList<BusCategory> ToBusCategoryList(IEnumerable<BusCategory> source)
        {
            if (source == null)
            {
                return null;
            }

            var result = new FdtList<BusCategory>();
            // Copies the elements into a new list, so adding to or removing from the source
            // collection later does not change the result.
            result.AddRange(source);
            return result;
        }
    }
}
