using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Fdt.Dtm;
using Fdt.Frame.StandIn;
using PointCommunication.Dtm.Messages;

namespace DtmSuite.Tests
{
    /// <summary>
    /// The whole chain as the frame joins it: a ПИ-001 stand-in on one end of a serial pair, the
    /// communication DTM on the other, the device DTM of a model below it, both online.
    /// </summary>
    public class DeviceChain : IDisposable
    {
        /// <summary>
        /// The device types the device DTM is created with; creating it with an id missing from
        /// this map throws.
        /// </summary>
        public static readonly Dictionary<string, Guid> DeviceTypes = new Dictionary<string, Guid>
        {
            ["PhE01"] = new Guid("C1C65FAA-882B-4F40-89C9-18106D210CAB"),
            ["PhE02"] = new Guid("309668CB-9C41-4F34-A711-CE629B7D5795"),
            ["PhE03"] = new Guid("7A5E446A-AF16-4FAB-B289-37337A0399C7"),
            ["PhE04"] = new Guid("8EB0A71E-22C3-4F05-A8E3-7C5E49991E33"),
            ["Pi002"] = new Guid("C487B88E-AD80-46C1-ABDF-220089A81DCE"),
        };

        private readonly SerialPair _pair = new SerialPair();
        private readonly Process _device;

        /// <param name="deviceModel">The model the stand-in plays, or null for no device on the line.</param>
        /// <param name="dtmModel">The model of the device DTM.</param>
        public DeviceChain(string deviceModel, string dtmModel, params string[] deviceArguments)
        {
            if (deviceModel != null)
            {
                var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
                foreach (var argument in new[] { Path.Combine(SerialPair.Root, "stubs/Pi001Device/bin/Debug/net10.0/Pi001Device.dll"), "--port", _pair.DeviceEnd, "--model", deviceModel }.Concat(deviceArguments))
                {
                    start.ArgumentList.Add(argument);
                }
                _device = Process.Start(start);
                _device.StandardOutput.ReadLine();
                _device.StandardOutput.ReadToEndAsync();
            }

            Communication = Frame.CreateDtm(typeof(PointCommunication.Dtm.DeviceModel).Assembly, Guid.NewGuid());
            CommunicationWindow = Frame.OpenUserInterface(Communication, 200);
            // The port is chosen before anything goes online; otherwise going online only reports
            // that no port is selected.
            CommunicationWindow.Send(new ChangeComPortRequestMessage(_pair.DtmEnd));
            Device = Frame.CreateDtm(typeof(Meldevio.Device.Dtm.DeviceModel).Assembly, DeviceTypes[dtmModel]);
            Frame.AddChild(Communication, Device);
            Window = Frame.OpenUserInterface(Device, 1);
            // The communication DTM goes online before the device DTM, which reaches the device
            // through its port.
            Frame.GoOnline(Communication);
            Frame.GoOnline(Device);
        }

        public FrameApplication Frame { get; } = new FrameApplication { Output = null };

        public DtmInstance Communication { get; }

        public UiSession CommunicationWindow { get; }

        public DtmInstance Device { get; }

        public UiSession Window { get; }

        public T Send<T>(DtmRequestMessage request) where T : DtmResponseMessage => (T)Window.Send(request).Single();

        public IEnumerable<string> LastMessages => Window.Events.OfType<Meldevio.Device.Dtm.Messages.UpdateLastMessage>().Select(message => message.LastMessage);

        public void Dispose()
        {
            // The process is killed and then awaited, so its end of the pair is released before
            // the pair is disposed.
            _device?.Kill();
            _device?.WaitForExit();
            _pair.Dispose();
        }
    }

    /// <summary>
    /// Class fixtures: every test in a class shares one chain and therefore one device state.
    /// </summary>
    public sealed class Hart7Device() : DeviceChain("PhE03", "PhE03");

    public sealed class Hart5Device() : DeviceChain("PhE01", "PhE01");
}
