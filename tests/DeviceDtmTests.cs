using System;
using System.Linq;
using Fdt;
using Fdt.Dtm.Functions;
using Fdt.Dtm.Network;
using Fdt.Dtm.Network.Hart;
using Fdt.Frame.StandIn;
using Fdt.Hart;
using Xunit;

namespace DtmSuite.Tests
{
    /// <summary>
    /// The device DTM (001) as the frame loads it and adds it below the communication DTM (002).
    /// </summary>
    public class DeviceDtmTests
    {
        private static readonly System.Reflection.Assembly DeviceAssembly = typeof(Meldevio.Device.Dtm.DeviceModel).Assembly;
        /// <summary>
        /// xUnit builds a new instance of the class for every test, so each test gets its own frame
        /// with no DTMs left over from another test.
        /// </summary>
        private readonly FrameApplication _frame = new FrameApplication { Output = null };

        [Theory]
        [InlineData("PhE01", 5, HartNetworkData.PollingAddressRangeSelection.Address0To15)]
        [InlineData("Pi002", 7, HartNetworkData.PollingAddressRangeSelection.Address0To63)]
        public void Loads_with_its_functions_and_the_network_data_of_its_type(string model, int systemDataSize, HartNetworkData.PollingAddressRangeSelection range)
        {
            // PhE01 is expected to publish system data size 5 with polling range 0 to 15, and
            // Pi002 size 7 with range 0 to 63.
            var dtm = _frame.CreateDtm(DeviceAssembly, DeviceChain.DeviceTypes[model]);

            var functions = dtm.PublishedFunctions.FunctionItems.Cast<UiFunction>().Select(function => (function.FunctionId, function.Label, function.Enabled));
            Assert.Equal(new[] { (1, "Открыть окно ПИ-001", true), (2, "Выбрать адрес опроса", true) }, functions);
            Assert.Equal(1, dtm.PublishedFunctions.DefaultFunctionId);
            // Single demands exactly one item under the HART protocol id, and the cast demands
            // that the item carries HART data.
            var networkData = ((NetworkData<HartNetworkData>)dtm.Model.NetworkData.GetNetworkDataInfo(HartBasicInfo.ProtocolId).NetworkDataItems.Single()).ProtocolSpecificNetworkData;
            Assert.Equal((systemDataSize, range), (networkData.SystemDataSize, networkData.PollingAddressRange.Value));
        }

        [Fact]
        public void Creation_fails_for_a_device_type_it_does_not_know()
        {
            Assert.Throws<InvalidOperationException>(() => _frame.CreateDtm(DeviceAssembly, Guid.NewGuid()));
        }

        [Fact]
        public void Added_below_the_communication_dtm_it_opens_its_address_dialog_and_a_second_child_is_refused()
        {
            var communication = _frame.CreateDtm(typeof(PointCommunication.Dtm.DeviceModel).Assembly, Guid.NewGuid());

            Assert.True(_frame.AddChild(communication, _frame.CreateDtm(DeviceAssembly, DeviceChain.DeviceTypes["PhE03"])));
            // Adding the child opened exactly one UI, entered under the label of function 2.
            Assert.Equal("Выбрать адрес опроса: 2", _frame.OpenedUis.Single());
            // The channel already holds the PhE03 DTM, so a second device is refused.
            Assert.False(_frame.AddChild(communication, _frame.CreateDtm(DeviceAssembly, DeviceChain.DeviceTypes["PhE01"])));
        }

        [Fact]
        public void Removed_from_the_channel_it_frees_it_for_another_child_and_a_dtm_not_on_it_is_refused()
        {
            var communication = _frame.CreateDtm(typeof(PointCommunication.Dtm.DeviceModel).Assembly, Guid.NewGuid());
            var device = _frame.CreateDtm(DeviceAssembly, DeviceChain.DeviceTypes["PhE03"]);
            _frame.AddChild(communication, device);

            Assert.True(_frame.RemoveChild(communication, device));
            Assert.True(_frame.AddChild(communication, _frame.CreateDtm(DeviceAssembly, DeviceChain.DeviceTypes["PhE01"])));
            // Removing the earlier DTM again returns false, since it is no longer on the channel.
            Assert.False(_frame.RemoveChild(communication, device));
        }

        [Fact]
        public void The_communication_dtm_refuses_a_device_type_it_does_not_name()
        {
            var communication = _frame.CreateDtm(typeof(PointCommunication.Dtm.DeviceModel).Assembly, Guid.NewGuid());

            Assert.False(_frame.AddChild(communication, _frame.CreateDtm(DeviceAssembly, DeviceChain.DeviceTypes["Pi002"])));
        }

        [Fact]
        public void The_static_function_provider_refuses_another_function_id()
        {
            var communication = _frame.CreateDtm(typeof(PointCommunication.Dtm.DeviceModel).Assembly, Guid.NewGuid());
            var provider = _frame.CreateStaticFunctionProvider(DeviceAssembly, communication);

            // Function id 47 is not one the provider serves, so executing it throws
            // FdtInvalidValueException.
            Assert.Throws<FdtInvalidValueException>(() => provider.EndExecute(provider.BeginExecute(47, new FdtList<FunctionArgument>(), (progress, state) => { }, null, null)));
        }
    }
}
