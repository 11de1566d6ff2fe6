namespace PointCommunication.Dtm
{
    using PointCommunication.Dtm.Infrastructure;

    /// <summary>
    /// Both functions share id 1, so matching by id cannot tell them apart.
    /// </summary>
    internal static class KnownFunctions
    {
        public static readonly DtmFunction ConnectAllChildDtmCommandFunction = new DtmFunction(
            1,
            "Connect all child DTMs",
            "Tries to connect all child DTMs.");

        public static readonly DtmFunction GetChildNodesCommandFunction = new DtmFunction(
            1,
            "Execute GetChildNodes",
            "Calls GetChildNodes.");
    }
}
