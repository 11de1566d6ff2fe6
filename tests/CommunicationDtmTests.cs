using System;
using System.Linq;
using System.Threading;
using Fdt;
using Fdt.Dtm.DataAccess;
using Fdt.Dtm.Functions;
using Fdt.Frame.StandIn;
using PointCommunication.Dtm.Messages;
using Xunit;

namespace DtmSuite.Tests
{
    /// <summary>
    /// The communication DTM (002) as the frame stand-in loads it: its function, the COM port
    /// messages and going online and offline.
    /// </summary>
    public class CommunicationDtmTests : IClassFixture<SerialPair>
    {
        private readonly SerialPair _pair;
        private readonly FrameApplication _frame = new FrameApplication { Output = null };
        private readonly DtmInstance _dtm;
        private readonly UiSession _window;

        /// <summary>
        /// xUnit builds this class anew for each test, so every test gets its own frame, DTM and
        /// window, while the serial pair is shared by the whole class.
        /// </summary>
        public CommunicationDtmTests(SerialPair pair)
        {
            _pair = pair;
            // The communication DTM accepts any type id, so a fresh one is used here; the device
            // DTM instead throws for an id it does not know.
            _dtm = _frame.CreateDtm(typeof(PointCommunication.Dtm.DeviceModel).Assembly, Guid.NewGuid());
            // Function 200 is the window the DTM publishes as its default function.
            _window = _frame.OpenUserInterface(_dtm, 200);
        }

        /// <summary>
        /// The window answers this request with exactly one message; any other count fails in
        /// Single.
        /// </summary>
        private bool IsConnected() => ((CheckConnectionStatusResponseMessage)_window.Send(new CheckConnectionStatusRequestMessage()).Single()).IsConnected;

        [Fact]
        public void Publishes_its_window_as_default_function()
        {
            var function = (UiFunction)_dtm.PublishedFunctions.FunctionItems.Single();

            Assert.Equal((200, "Открыть окно Point Communication", true), (function.FunctionId, function.Label, function.Enabled));
            Assert.Equal(200, _dtm.PublishedFunctions.DefaultFunctionId);
        }

        [Fact]
        public void Its_data_services_and_static_release_call_back_with_their_state_when_done()
        {
            var model = _dtm.Model;
            var begins = new Func<AsyncCallback, IAsyncResult>[]
            {
                callback => model.DeviceData.BeginGetDataInfo(null, callback, "state"),
                callback => model.DeviceData.BeginRead(new FdtList<ReadRequest>(), null, callback, "state"),
                callback => model.DeviceData.BeginWrite(new FdtList<WriteRequest>(), null, callback, "state"),
                callback => model.InstanceData.BeginGetDataInfo(null, callback, "state"),
                callback => model.InstanceData.BeginRead(new FdtList<ReadRequest>(), null, callback, "state"),
                callback => model.InstanceData.BeginWrite(new FdtList<WriteRequest>(), null, callback, "state"),
                callback => ((IStaticFunction)model).BeginRelease(null, callback, "state"),
            };

            foreach (var begin in begins)
            {
                // A fresh event per begin, so a late callback from one call cannot satisfy the
                // wait of the next.
                using var called = new ManualResetEventSlim();
                object state = null;
                begin(result => { state = result.AsyncState; called.Set(); });

                // Each begin must call back within five seconds and hand back the state object it
                // was given.
                Assert.True(called.Wait(TimeSpan.FromSeconds(5)));
                Assert.Equal("state", state);
            }
        }

        [Fact]
        public void Opens_the_chosen_port_online_and_closes_it_offline()
        {
            // The port has to be chosen before going online; without it, going online only shows
            // the no-port message box.
            Assert.IsType<ChangeComPortResponseMessage>(_window.Send(new ChangeComPortRequestMessage(_pair.DtmEnd)).Single());

            _frame.GoOnline(_dtm);
            Assert.True(IsConnected());
            _frame.GoOffline(_dtm);

            Assert.False(IsConnected());
            // Exactly one connected event and one disconnected event, in that order, and nothing
            // in between.
            Assert.Equal(new[] { true, false }, _window.Events.OfType<UpdateConnectionStatusMessage>().Select(e => e.IsConnected));
            Assert.Empty(_frame.MessageBoxes);
        }

        [Fact]
        public void Online_without_a_port_tells_the_user_and_stays_disconnected()
        {
            _frame.GoOnline(_dtm);

            Assert.Equal("COM порт не выбран. Выберите другой COM порт и переподключите DTM.", _frame.MessageBoxes.Single());
            Assert.False(IsConnected());
        }

        [Fact]
        public void Online_with_a_missing_port_tells_the_user_and_stays_disconnected()
        {
            // A name that does not exist on the serial pair, so opening it fails.
            _window.Send(new ChangeComPortRequestMessage(_pair.DtmEnd + "-missing"));

            _frame.GoOnline(_dtm);

            // Only the start of the text is fixed; anything after it is not checked.
            Assert.StartsWith("Не удалось открыть COM порт.", _frame.MessageBoxes.Single());
            Assert.False(IsConnected());
        }
    }
}
