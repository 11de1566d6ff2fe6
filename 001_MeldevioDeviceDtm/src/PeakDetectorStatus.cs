/*
 * Plain holder for four float values: factory and user minimum and maximum PV.
 */
namespace Meldevio.Device.Dtm
{
    public class PeakDetectorStatus
    {
        public float PvFactoryMin { get; set; }
        public float PvFactoryMax { get; set; }
        public float PvUserMin { get; set; }
        public float PvUserMax { get; set; }
    }
}
