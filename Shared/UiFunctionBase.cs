using System;
using Fdt;
using Fdt.Dtm;
using Fdt.Dtm.CommonComponent.Contract;
using Fdt.Dtm.CommonComponent.Contract.Configuration;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Contract.UserInterface;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using Fdt.Dtm.Functions;
using Fdt.Dtm.Ui;


namespace Shared
{
    /// <summary>
    /// Interface definition for User Interface Functions (UIF). Has to be implemented by the user to create a UIF under FDT.
    /// </summary>
    /// <remarks>
    /// To create a user interface at least the following two methods has to be implemented :
    /// <list type="bullet">
    /// <item>
    ///<description><see cref="IUserInterfaceFunction.CreateControl"/></description>
    ///</item>
    /// <item>
    ///<description><see cref="IUserInterfaceFunction.InvokeStandardAction"/></description>
    ///</item>
    /// </list>
    /// </remarks>
    public abstract class UiFunctionBase : IUserInterfaceFunction
    {
        /// <summary>
        /// Provides access to all FDT specific information. is initialized in <see cref="BeginInitialize"/>.
        /// </summary>
        protected IUserInterfaceFunctionComponent _uiComponent;

        /// <summary>
        /// is initialized in <see cref="BeginInitialize"/>
        /// </summary>
        protected IDtmUiMessaging _dtmUiMessaging;

        /// <summary>
        /// is initialized in <see cref="BeginInitialize"/>
        /// </summary>
        protected IDtmOperationController _dtmOperation;

        /// <summary>
        /// is initialized in <see cref="BeginInitialize"/>
        /// </summary>
        protected IDtmLogger _logger;

        /// <summary>
        /// Starts non-empty so the getter has a label to return before anything assigns one.
        /// </summary>
        private string _dtmSystemGuiLabel = "Default system gui label";

        /// <summary>
        /// Gets or sets the DTMs system GUI's <c>Label</c> (see <c>Menu</c> and <c>Toolbar</c> attributes of <see cref="DtmUserInterfaceFunctionAttribute"/>), used to render menu item and button toolbar items.
        /// </summary>
        public string DtmSystemGuiLabel
        {
            get { return _dtmSystemGuiLabel; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("DtmSystemGuiLabel");
                }
                _dtmSystemGuiLabel = value;
            }
        }

        /// <summary>
        /// Gets the <see cref="UiOperationMode"/> in which the <see cref="IUserInterfaceFunction"/> component is to run. 
        /// </summary>
        /// <remarks>This property is to be implemented in order to specify in which operation mode the <see cref="IUserInterfaceFunction"/> has to be started.
        /// </remarks>
        public UiOperationMode OperationMode
        {
            // Always Ui mode; the property is not virtual, so derived functions cannot change it.
            get { return UiOperationMode.Ui; }
        }

        /// <summary>
        /// Begin asynchronous <see cref="IUserInterfaceFunction.Close"/> operation 
        /// </summary>
        /// <param name="progress">delegate the DTM can use to notify the application about the progress of the operation.</param>
        /// <param name="callback">Optional. The method to be called when the request is completed. If <b>null</b>, the method is not called.</param>
        /// <param name="asyncState">Optional. A user-defined object that contains information about the operation. This object is returned to the callback method when it is invoked.</param>
        /// <returns>Returns an <see cref="DtmOperation"/> object that represents this asynchronous operation.</returns>
        /// <remarks>
        /// The frame application calls this method when the user interface component has to be closed.
        /// </remarks>
        public IAsyncResult BeginClose(ProgressCallback progress, AsyncCallback callback, object asyncState )
        {
            // The Close operation unsubscribes from DTM events before calling the derived Close,
            // so no new event batches are queued after the subclass has run its teardown.
            var operation = new DtmOperation(
                "UiFunction.Close",
                op =>
                {
                    _uiComponent.DtmUiMessaging.DtmSpecificEventOccured -= DtmSpecificEventOccured;
                    Close();
                },
                callback,
                asyncState);
            // The operation itself is returned as the IAsyncResult; EndClose hands it back to
            // DtmOperation.End.
            _uiComponent.DtmOperation.Start( operation, DtmOperationExecutionType.Asynchronous );
            return operation;
        }

        /**
         * <summary>Begin asynchronous <see cref="IUserInterfaceFunction.Initialize"/> operation</summary>
         * <param name="userInterfaceFunctionComponent">Interface which provides access to all FDT specific information. </param>
         * <param name="progress">Method the DTM can use to notify the application about the progress of the operation.</param>
         * <param name="callback">Optional. The method to be called when the request is completed. If <b>null</b>, the method is not called.</param>
         * <param name="asyncState">Optional. A user-defined object that contains information about the operation. This object is returned to the callback method when it is invoked.</param>
         * <returns>Returns an <see cref="DtmOperation"/> object that represents this asynchronous operation.</returns>
         * <remarks>
         * Is called by the frame application to initialize the UIF.
         * </remarks>
         */
        public IAsyncResult BeginInitialize(IUserInterfaceFunctionComponent userInterfaceFunctionComponent, ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            // These fields are assigned synchronously, before the operation starts, because the
            // operation body and every later call use them.
            _uiComponent = userInterfaceFunctionComponent;
            _dtmUiMessaging = _uiComponent.DtmUiMessaging;
            _dtmOperation = _uiComponent.DtmOperation;
            _logger = _uiComponent.Logger;

            var operation = new DtmOperation(
                "UiFunction.BeginInitialize",
                op =>
                {
                    // The subscription is made inside the asynchronous operation, just before
                    // Initialize, so events raised before this operation runs are not received.
                    _dtmUiMessaging.DtmSpecificEventOccured += DtmSpecificEventOccured;
                    Initialize();
                },
                callback,
                asyncState );

            _dtmOperation.Start(operation, DtmOperationExecutionType.Asynchronous);
            return operation;
        }

        /// <summary>
        /// Initializes custom UIF managed resources.
        /// </summary>
        protected virtual void Initialize()
        {
        }

        /// <summary>
        /// Each event batch is passed to ProcessDtmEvents through its own operation on the GUI
        /// thread. Overrides can therefore update view-bound state directly.
        /// </summary>
        private void DtmSpecificEventOccured(FdtList<DtmEventMessage> eventMessages)
        {
            var operation = new DtmOperation(
                nameof(ProcessDtmEvents),
                context =>
                {
                    ProcessDtmEvents(eventMessages);
                }
            );
            _dtmOperation.Start( operation, DtmOperationExecutionType.Asynchronous, DtmOperationThreadType.GuiThread );
        }

        /// <summary>
        /// Process DTM specific to inform the DTM about a UIF internal event
        /// </summary>
        /// <param name="eventMessages">The event messages to be processed</param>
        protected virtual void ProcessDtmEvents(FdtList<DtmEventMessage> eventMessages)
        {
        }

        /// <summary>
        /// Called after the Engineering Tool loaded the control.
        /// </summary>
        /// <remarks>Allow the control to access the host and perform custom initialization.</remarks>
        public virtual void ControlLoaded()
        {
        }

        /// <summary>
        /// Create user interface.
        /// </summary>
        /// <remarks>
        /// Create new instance of user interface and return it.
        /// </remarks>
        protected abstract object CreateUserInterface();

        /// <summary>
        /// Gets a instance of the user interface.
        /// </summary>
        /// <returns>Returns a control (<b>System.Windows.Forms.UserControl</b> or <b>System.Windows.Controls.UserControl</b>) which will be embedded into the FDT window.</returns>
        public object CreateControl()
        {
            // Every call builds a new control through CreateUserInterface.
            return CreateUserInterface();
        }

        /**
         * <summary>End asynchronous <see cref="IUserInterfaceFunction.BeginClose"/> operation</summary>
         * <param name="asyncResult">Reference to the <see cref="IAsyncResult"/> object returned by the <see cref="IUserInterfaceFunction.BeginClose"/>.</param>
         */
        public void EndClose( IAsyncResult asyncResult )
        {
            DtmOperation.End(asyncResult);
        }

        /**
         * <summary>End asynchronous <see cref="IUserInterfaceFunction.Initialize"/> operation</summary>
         * <param name="asyncResult">Reference to the <see cref="IAsyncResult"/> object returned by the <see cref="IUserInterfaceFunction.BeginInitialize"/>.</param>
         */
        public void EndInitialize( IAsyncResult asyncResult )
        {
            DtmOperation.End(asyncResult);
        }

        /**
         * <summary>This method is not implemented. Only relevant for custom toolbars</summary>
         */
        public void InvokeCustomAction(int actionId)
        {
            // Ignore custom toolbar button and accept everything
        }

        /// <summary>
        /// Invoke standard function (new/save/delete/..)
        /// </summary>
        public void InvokeStandardAction(StandardActionId action)
        {
        }

        /// <summary>
        /// Possible deadlock detected
        /// </summary>
        /// <param name="diagnosticInformation">FDT Diagnosic flags</param>
        public void PossibleDeadlockDetected(DtmDiagnosticInformation diagnosticInformation)
        {
        }

        /// <summary>
        /// Close user interface function
        /// </summary>
        protected virtual void Close()
        {
        }
    }
}
