/*
 * Offers a single report, id 1, and generates it by writing a fixed XHTML body to TestReport.xhtml
 * in the given directory. BeginGenerateReport wraps the work in a cancellable DtmOperation of
 * String started on the device model's component. CancelGenerateReport signals that operation, and
 * EndGenerateReport returns its result, the report file name. Progress goes through the caller's
 * callback in steps of one, with a 50 ms sleep per step, so an uncancelled run takes about five
 * seconds. A cancelled run deletes the written file before ending with a cancellation.
 */
using Fdt;
using Fdt.Dtm;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using Fdt.Dtm.Reporting;
using System;
using System.IO;
using System.Threading;

namespace PointCommunication.Dtm.Infrastructure
{
    public sealed class ReportingDummy : IReporting
    {
        const int ReportId = 1;
        const string ReportContent = "<body><h1>This is a test report created using DTM Common Component!</h1></body>";
        const string ReportFileName = "TestReport.xhtml";

        readonly ReportInfo _ReportInfo;
        DeviceModelBase _DeviceModel;

        public ReportingDummy(DeviceModelBase deviceModel)
        {
            _DeviceModel = deviceModel;
            // The report list is built once and returned by Reports on every call; its one entry
            // is marked synchronous and uses the same id the generator checks.
            _ReportInfo = new ReportInfo
                          {
                              AvailableReports = new FdtList<ReportItem>
                                                 {
                                                     new ExecutableReport("Test report", isAsyncReport: false, reportId: ReportId)
                                                 }
                          };
        }

        #region IReporting Members

        public ReportInfo Reports
        {
            get { return _ReportInfo; }
        }

        /// <summary>
        /// asyncState is handed back to the caller in every progress call.
        /// </summary>
        public IAsyncResult BeginGenerateReport(Int32 reportId, Uri directoryPath, ProgressCallback progress, AsyncCallback callback, Object asyncState)
        {
            var operation = new DtmOperation<String>("GenerateReport", (context, cancelToken) =>
                                                                       {
                                                                           // Any id other than 1 fails before a file is
                                                                           // created.
                                                                           if (reportId != ReportId)
                                                                               throw new FdtOperationFailedException("Invalid report id found.");

                                                                           // Generate report and use progress call-back to report progress
                                                                           var writer = File.CreateText(Path.Combine(directoryPath.LocalPath, ReportFileName));
                                                                           // The file is written and closed in full before any
                                                                           // progress is reported, so cancellation can only act
                                                                           // after it exists.
                                                                           writer.WriteLine(ReportContent);
                                                                           writer.Close();
                                                                           writer.Dispose();

                                                                           // Reports 0 through 99, 50 ms apart; a cancel stops
                                                                           // the loop at the next check, after that step's
                                                                           // progress has been reported.
                                                                           for (int i = 0; i < 100; i++)
                                                                           {
                                                                               progress(new ProgressInfo(i), asyncState);

                                                                               if (cancelToken.IsCancellationRequested == true)
                                                                               {
                                                                                   break;
                                                                               }

                                                                               Thread.Sleep(50);
                                                                           }

                                                                           // Sent after the loop whether or not it was
                                                                           // cancelled, so even a cancelled run ends with a
                                                                           // final report of 100.
                                                                           progress(new ProgressInfo(100), asyncState);

                                                                           // Because the file already exists, cancellation
                                                                           // removes it before ThrowIfCancellationRequested
                                                                           // ends the operation.
                                                                           if (cancelToken.IsCancellationRequested)
                                                                           {
                                                                               File.Delete(Path.Combine(directoryPath.LocalPath, ReportFileName));
                                                                               cancelToken.ThrowIfCancellationRequested();
                                                                           }

                                                                           return ReportFileName;
                                                                       }, callback);
            _DeviceModel.DtmComponent.DtmOperation.Start(operation, DtmOperationExecutionType.Domain);
            return operation;
        }

        /// <summary>
        /// Needs the object BeginGenerateReport returned; any other IAsyncResult makes the cast
        /// throw InvalidCastException.
        /// </summary>
        public void CancelGenerateReport(IAsyncResult asyncResult)
        {
            ((DtmOperation<String>)asyncResult).Cancel();
        }

        /// <summary>
        /// Same cast rule as cancelling; the result is the file name, not a full path, so the
        /// caller combines it with the directory it passed in.
        /// </summary>
        public String EndGenerateReport(IAsyncResult asyncResult)
        {
            return ((DtmOperation<String>)asyncResult).GetResult();
        }

        #endregion
    }
}
