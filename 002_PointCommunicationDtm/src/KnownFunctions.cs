namespace PointCommunication.Dtm
{
    using PointCommunication.Dtm.Infrastructure;

    /// <summary>
    /// Each function has its own id, so matching by id tells them apart.
    /// </summary>
    internal static class KnownFunctions
    {
        public static readonly DtmFunction ConnectAllChildDtmCommandFunction = new DtmFunction(
            1,
            "Connect all child DTMs",
            "Tries to connect all child DTMs.");

        public static readonly DtmFunction GetChildNodesCommandFunction = new DtmFunction(
            2,
            "Execute GetChildNodes",
            "Calls GetChildNodes.");
    }
}
