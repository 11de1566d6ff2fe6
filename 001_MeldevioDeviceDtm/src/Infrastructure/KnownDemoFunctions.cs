/*
 * Holds a fixed set of DtmFunction descriptors, each built once from a numeric id, a display name
 * and a description, and shared through a static readonly field. Ids are distinct within this set.
 * Most lie between 100001 and 100019, with 100002 and 100007 absent, and two use the small values
 * 12 and 48.
 */
using Shared.Infrastructure;

namespace Meldevio.Device.Dtm.Infrastructure
{
  public static class KnownDemoFunctions
  {
    /// <summary>
    /// Each field is assigned once during the type's static initialization and cannot be reassigned
    /// afterwards.
    /// </summary>
    public static readonly DtmFunction WfcDemoModelessFunction = new DtmFunction(100001, "Demo Modeless Function (WinForms)", "A WinForms demo modeless function");
    /// <summary>
    /// Id 12 sits outside the 1000xx series used by the WinForms entries.
    /// </summary>
    public static readonly DtmFunction WpfDemoModelessFunction = new DtmFunction(12, "Demo Modeless Function (WPF)", "A WPF demo modeless function");
    public static readonly DtmFunction WfcCommunicationSettingsFunction = new DtmFunction(100003, "Communication Settings", "Function for changing if incoming or outgoing communication requests are processed parallel or sequential");
    /// <summary>
    /// This entry and the one with id 48 are the only two whose names carry no WinForms or WPF tag.
    /// </summary>
    public static readonly DtmFunction DemoCommandFunction = new DtmFunction(100004, "Demo Command Function", "Demonstrates execution of a command function");
    public static readonly DtmFunction WfcOfflineParameterizationWithChannels = new DtmFunction(100005, "Offline Parameterization wit Channels", "Offline Parameterization wit Channels for Communication & Gateway DTMs");
    public static readonly DtmFunction WfcDemoModalFunction = new DtmFunction(100006, "Demo Modal Function (WinForms)", "A WinForms demo modal function");
    /// <summary>
    /// Id 48, like 12, is a small value rather than part of the 1000xx series.
    /// </summary>
    public static readonly DtmFunction DemoStaticFunction = new DtmFunction(48, "Demo Static Function", "Demonstrates execution of a static function");
    public static readonly DtmFunction WfcDemoModelessCommandFunction = new DtmFunction(100008, "Demo Modeless Command Function (WinForms)", "A WinForms demo modeless command function");
    public static readonly DtmFunction WfcDemoModalCommandFunction = new DtmFunction(100009, "Demo Modal Command Function (WinForms)", "A WinForms demo modal command function");
    /// <summary>
    /// The dynamic function entries run from 100010 to 100019: the base entry, then #1 to #9, with
    /// ids rising by one.
    /// </summary>
    public static readonly DtmFunction WfcDemoDynamicFunction = new DtmFunction(100010, "Demo Dynamic Function (WinForms)", "A WinForms demo dynamic function");
    public static readonly DtmFunction WfcDemoDynamicFunction1 = new DtmFunction(100011, "Demo Dynamic Function #1 (WinForms)", "A WinForms demo dynamic function #1");
    public static readonly DtmFunction WfcDemoDynamicFunction2 = new DtmFunction(100012, "Demo Dynamic Function #2 (WinForms)", "A WinForms demo dynamic function #2");
    public static readonly DtmFunction WfcDemoDynamicFunction3 = new DtmFunction(100013, "Demo Dynamic Function #3 (WinForms)", "A WinForms demo dynamic function #3");
    public static readonly DtmFunction WfcDemoDynamicFunction4 = new DtmFunction(100014, "Demo Dynamic Function #4 (WinForms)", "A WinForms demo dynamic function #4");
    public static readonly DtmFunction WfcDemoDynamicFunction5 = new DtmFunction(100015, "Demo Dynamic Function #5 (WinForms)", "A WinForms demo dynamic function #5");
    public static readonly DtmFunction WfcDemoDynamicFunction6 = new DtmFunction(100016, "Demo Dynamic Function #6 (WinForms)", "A WinForms demo dynamic function #6");
    public static readonly DtmFunction WfcDemoDynamicFunction7 = new DtmFunction(100017, "Demo Dynamic Function #7 (WinForms)", "A WinForms demo dynamic function #7");
    public static readonly DtmFunction WfcDemoDynamicFunction8 = new DtmFunction(100018, "Demo Dynamic Function #8 (WinForms)", "A WinForms demo dynamic function #8");
    /// <summary>
    /// No id in this class is above 100019, the value used here.
    /// </summary>
    public static readonly DtmFunction WfcDemoDynamicFunction9 = new DtmFunction(100019, "Demo Dynamic Function #9 (WinForms)", "A WinForms demo dynamic function #9");
  }
}
