/*
 * Defines the functions this DTM offers as shared static instances. Each is built from a numeric
 * id, a display name and a description, and the ids run from 1 to 10 with no gaps.
 */
using Meldevio.Dtm.Configuration;

namespace Meldevio.Device.Dtm
{
    /// <summary>
    /// The set of functions supported by this DTM.
    /// </summary>
    public class KnownFunctions
    {
        public static readonly DtmFunction ObserveFunction = new DtmFunction(1, "Observe", "Observes parameters from device");

        public static readonly DtmFunction SyncTransactionFunction = new DtmFunction(2, "Synchronous Transaction", "Reads data synchronously from the device");

        /// <summary>
        /// Uses the same display name "Observe" as id 1, so only the id and the description tell
        /// the two apart.
        /// </summary>
        public static readonly DtmFunction Tmt82ObserveFunction = new DtmFunction(3, "Observe", "Observes parameters from device iTemp TMT82");

        public static readonly DtmFunction ProduceCommunicationFunction = new DtmFunction(4, "Produce Communication", "Produces communication requests to the device"); 

        public static readonly DtmFunction SimpleUploadSimulationFunction = new DtmFunction(5, "Upload Simulation", "Simulates a simple upload sequence");

        public static readonly DtmFunction OnlineParameters = new DtmFunction(6, "Online parameters", "Provides online parameterization");

        public static readonly DtmFunction OpenGuiModelessFunction = new DtmFunction(7, "Open GUI modeless Function", "Opens a modeless window via DTM business logic.");

        public static readonly DtmFunction OpenGuiModalFunction = new DtmFunction(8, "Open GUI modal Function", "Opens a modal window via DTM business logic.");

        public static readonly DtmFunction CloseGuiCommandFunction = new DtmFunction(9, "Close all GUI Functions", "Closes all GUI Functions via DTM business logic.");

        /// <summary>
        /// This is the only entry created with a null description.
        /// </summary>
        public static readonly DtmFunction OpenPi001ViewCommandFunction = new DtmFunction(10, "Open MELDEVIO view", null);
    }
}
