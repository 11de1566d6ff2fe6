using System.Runtime.Serialization;
using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    /// <summary>
    /// Enables or disables the simulation of the primary variable. If simulation ist enables, the simulation value is set as PvValue.
    /// </summary>
    [DataContract]
    public class SetPvSimulationValueRequestMessage : DtmRequestMessage
    {
        /// <summary>
        /// When simulation is disabled, PvValue is still sent but the description gives it no role.
        /// </summary>
        [DataMember]
        public bool EnableSimulation { get; private set; }
        [DataMember]
        public float PvValue { get; private set; }

        /// <summary>
        /// Both values are fixed at construction.
        /// </summary>
        public SetPvSimulationValueRequestMessage(bool enableSimulation, float pvValue)
        {
            EnableSimulation = enableSimulation;
            PvValue = pvValue;
        }
    }
}
