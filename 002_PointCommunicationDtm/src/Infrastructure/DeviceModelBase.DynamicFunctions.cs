namespace PointCommunication.Dtm.Infrastructure
{
    using System.Linq;

    using Fdt.Dtm;
    using Fdt.Dtm.Functions;

    using PointCommunication.Dtm.Infrastructure.Messages;

    public abstract partial class DeviceModelBase
    {
        /// <summary>
        /// Publishes the dynamic function with the requested pool index as a UI function, unless
        /// it is published already. The response only tells that the request was handled.
        /// </summary>
        private DtmResponseMessage ProcessOpenDynamicFunctionRequestMessage(OpenDynamicFunctionRequestMessage message)
        {
            var dynamicFunction = DynamicFunctionPool[message.FunctionId];
            if (!Functions.FunctionItems.OfType<UiFunction>().Any(item => item.FunctionId == dynamicFunction.Id))
            {
                Functions.FunctionItems.Add(dynamicFunction.CreateNewUiFunction());
                // The setter passes the changed functions to the host.
                Functions = Functions;
            }

            return new OpenDynamicFunctionResponseMessage();
        }
    }
}
