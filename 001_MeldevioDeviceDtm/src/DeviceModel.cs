/*
 * Builds the device model the hosting framework works with. Each factory override creates a
 * communication controller or connector that is bound to this model. The network data container
 * gets a system data size chosen by the active device type. The functions offered to the host are
 * built from FunctionByIdDictionary, with function 1 as the default.
 */
using System;
using System.Collections.Generic;
using Fdt;
using Fdt.Dtm.CommonComponent.Contract;
using Fdt.Dtm.CommonComponent.Contract.Configuration;
using Fdt.Dtm.CommonComponent.Contract.Topology;
using Fdt.Dtm.CommonComponent.Contract.UserInterface;
using Fdt.Dtm.Functions;
using Shared.Infrastructure;
namespace Meldevio.Device.Dtm
{
    [DtmDeviceModel]
    public class DeviceModel : DeviceModelBase
    {
        #region functions
        /// <summary>
        /// Function id with FunctionHandle. Needed by hosting environment.
        /// </summary>
        public Dictionary<Int32, UiFunction> FunctionByIdDictionary { get; }
            = new Dictionary<Int32, UiFunction>
            {
                // group 1: Open DTM UI
                {1, new UiFunction(1, "Открыть окно ПИ-001", true, false)},
                // group 2: select polling address
                {2, new UiFunction(2, "Выбрать адрес опроса", true, false)},

            };
        #endregion
        protected override ICommunicationController CreateCommunicationController()
        {
            return new CommunicationController(this);
        }
        protected override IDtmMessageConnector CreateDtmMessageConnector()
        {
            return new DtmMessageConnector(this);
        }
        protected override IUserInterfaceConnector CreateUserInterfaceConnector()
        {
            return new UserInterfaceConnector(this);
        }

        protected override NetworkDataContainer CreateNetworkDataContainer()
        {
            int systemDataSize;
            // Guid.ToString() gives a lowercase form without braces, so the device type is
            // uppercased and wrapped in braces to match the literals below.
            switch ("{" + DtmComponent.RuntimeInformation.ActiveDeviceType.ToString().ToUpper() + "}")
            {
                case "{309668CB-9C41-4F34-A711-CE629B7D5795}":
                case "{C1C65FAA-882B-4F40-89C9-18106D210CAB}":
                    systemDataSize = 5;
                    break;
                case "{8EB0A71E-22C3-4F05-A8E3-7C5E49991E33}":
                case "{7A5E446A-AF16-4FAB-B289-37337A0399C7}":
                case "{C487B88E-AD80-46C1-ABDF-220089A81DCE}":
                    systemDataSize = 7;
                    break;
                // Any device type not listed here makes container creation throw, so supporting a
                // new type needs a case added above.
                default:
                    throw new InvalidOperationException();
            }
            Guid systemTag = DtmComponent.RuntimeInformation.DtmSystemTag;

            // The container is created from this instance's system tag and the size chosen above.
            return new NetworkDataContainer(systemTag, systemDataSize);
        }

        protected override FunctionInfo CreateFunctions()
        {
            FdtList<FunctionItem> functions = new FdtList<FunctionItem>();
            // Every entry in the dictionary becomes a function item, so adding an entry there is
            // enough to offer it to the host.
            foreach (KeyValuePair<int, UiFunction> functionItem in FunctionByIdDictionary)
            {
                functions.Add(functionItem.Value);
            }

            // DefaultFunctionId 1 matches key 1 in FunctionByIdDictionary; removing that entry
            // would leave the default pointing at no listed function.
            return new FunctionInfo
            {
                FunctionItems = functions,
                DefaultFunctionId = 1
            };
        }
    }
}
