using System;

namespace HostServices
{
    /// <summary>
    /// Bit flags that indicate an operation over a project domain object
    /// or the application
    /// </summary>
    [Flags]
    public enum ApplicationNotificationCode
    {
        /// <summary>
        /// Indicates none operation
        /// </summary>
        ancNone = 0x0,
        /// <summary>
        /// Indicates that a new project was created
        /// </summary>
        ancProjectNew = 0x1,
        /// <summary>
        /// Indicates that a project was opened
        /// </summary>
        ancProjectOpened = 0x2,
        /// <summary>
        /// Indicates that the caption of the application
        /// should be refreshes, probably by the project´s title changed
        /// </summary>
        ancRefreshCaption = 0x4,
        /// <summary>
        /// Indicates that elements in the user interface should be update
        /// (enabled/disables etc.)
        /// </summary>
        ancSetButtons = 0x8,
        /// <summary>
        /// To syncronized with the Main Form, the Main Form being closed
        /// </summary>
        ancCloseMainForm = 0x10,
        /// <summary>
        /// Indicates that the project is closing
        /// </summary>
        ancProjectClosing = 0x20,
        /// <summary>
        /// Indicates that the data source of the project changed
        /// </summary>
        ancDataSourceChanged = 0x40,
        /// <summary>
        /// Indicates that the actions list of the current sheet
        /// were changed (for example, the default action was set)
        /// </summary>
        ancActionListModified = 0x80,
    }
    /// <summary>
    /// Bit flags that indicate an operation over a sheet domain object
    /// or the application
    /// </summary>
    [Flags]
    public enum DrawingNotificationCode
    {
        /// <summary>
        /// Default enumeration nothing
        /// </summary>
        dncNone = 0x0,
        /// <summary>
        /// The current sheet should be stored
        /// </summary>
        dncStoreSheet = 0x1,
        /// <summary>
        /// Informs that there was some cancel operation
        /// </summary>
        dncCancelAction = 0x2,
        /// <summary>
        /// Informs that the sheet will be close, so the application should cancel all edit operations undone 
        /// </summary>
        dncClosingSheet = 0x4,
        /// <summary>
        /// Informs that the buttons should be update (Enabled/Disabled etc)
        /// to take a present balance of operations necessary
        /// </summary>
        dncSetButtons = 0x8,
        /// <summary>
        /// Informs that scale in the user interface (DesignerForm statusbar, UsbDesignerForm, etc. should be achieved)
        /// </summary>
        dncSetScale = 0x10,
        /// <summary>
        /// Informs that rotation should be achieved in the user interface
        /// </summary>
        dncSetRotation = 0x20,
        /// <summary>
        /// Informs ... (like X,Y) should be achieved in the user interface
        /// </summary>
        dncSetOrigin = 0x40,
        /// <summary>
        /// Each value here is a single bit, so codes can be OR-ed together. CodeStr then lists
        /// every set name, and an entry in the disabled list matches only that exact combined text.
        /// </summary>
        dncSetDimensions = 0x80,
        /// <summary>
        /// dncRecalc continues the power-of-two sequence. 0x100 is bit 8.
        /// </summary>
        dncRecalc = 0x100,
        /// <summary>
        /// Indicates that the neccesity of reviewing the background
        /// color or background bitmap
        /// </summary>
        dncSetBackground = 0x200,
        /// <summary>
        /// Indicates the user interface must be refreshed
        /// </summary>
        dncUpdateTitles = 0x400,
        /// <summary>
        /// Indicates the sheet must be repainted 
        /// and compute other attributes of display
        /// </summary>
        dncReloadSheet = 0x800,
        /// <summary>
        /// 0x1000 and 0x2000 are bits 12 and 13. Keep new codes on unused bits so combined values
        /// stay distinct.
        /// </summary>
        dncHighlightInstanceFigures = 0x1000,
        dncHighlightFigure = 0x2000,
        /// <summary>
        /// 0x4000 is bit 14.
        /// </summary>
        dncSetMeasurementSettings = 0x4000,
        /// <summary>
        /// Gets the routing to processing the keydown event from the main form to the DesignerForm
        /// </summary>
        dncHandleKeyDown = 0x8000,
        /// <summary>
        /// dncSheetOpened and dncSheetClosed are separate bits, so one value can carry both. Their
        /// names then appear together in CodeStr.
        /// </summary>
        dncSheetOpened = 0x10000,
        dncSheetClosed = 0x20000,
        /// <summary>
        /// Informs what sheet was made current
        /// </summary>
        dncSheetMadeCurrent = 0x40000,
        /// <summary>
        /// Indicates sheet must be refreshed, probably the sheet's dimensions were modified
        /// </summary>
        dncRefreshSheet = 0x80000,
        /// <summary>
        /// 0x100000 is bit 20, the highest bit used in this enum.
        /// </summary>
        dncSetBWMode = 0x100000
    }

    /// <summary>
    /// Indicates a change in the HostApplication - nothing, to indicate open or to indicate close the host's main form
    /// </summary>
    [Flags]
    public enum HostAppNotificationCode
    {
        /// <summary>
        /// A zero value prints as "hancNone" from ToString, so CodeStr gives that name rather than
        /// an empty string.
        /// </summary>
        hancNone = 0x0,
        /// <summary>
        /// Open and close are distinct bits. Sending both at once gives the CodeStr
        /// "hancOpenMainForm, hancCloseMainForm".
        /// </summary>
        hancOpenMainForm = 0x1,
        hancCloseMainForm = 0x2,
    }

    /// <summary>
    /// Bit flags that indicate a operation over a project view user control´s data
    /// </summary>
    [Flags]
    public enum ProjectViewNotificationCode
    {
        /// <summary>
        /// Indicates nothing notification
        /// </summary>
        pncNone = 0x0,
        /// <summary>
        /// Indicates the interface should be initialized
        /// </summary>
        pncInitialiseControl = 0x1,
        /// <summary>
        /// Indicates a new update mode has being established
        /// </summary>
        pncSetUpdateMode = 0x2,
        /// <summary>
        /// Indicates the selected nodes should be get
        /// </summary>
        pncGetSelectedNodes = 0x4,
        /// <summary>
        /// Indicates the content of TreeView should be refreshed
        /// </summary>
        pncRefreshTreeViews = 0x8,
        /// <summary>
        /// In HRS appropriates a Master Task View
        /// </summary>
        pncRefreshWBS = 0x10,
        /// <summary>
        /// Indicates to focus on some node
        /// </summary>
        pncFocusNode = 0x20,
        /// <summary>
        /// Indicates that a diferent page is selected
        /// </summary>
        pncDrawingSelectedPageChanged = 0x40,
        /// <summary>
        /// From here on, every code takes the next bit in turn, 0x80 through 0x800000. That is bits
        /// 7 to 23, all within int.
        /// </summary>
        pncSheetsAdded = 0x80,
        /// <summary>
        /// Indicates that all control´s graphic elements on the interface should be Set
        /// </summary>
        pncSetButtons = 0x100,
        /// <summary>
        /// The names in this block are the exact strings used by NotificationMessagesDisabled.
        /// </summary>
        pncSetMeasurementNodeVisibility = 0x200,
        pncSynchronizeMeasurementsVisibility = 0x400,
        pncRefreshStatus = 0x800,
        pncEditMeasurement = 0x1000,
        pncRefreshRepositoryItems = 0x2000,
        pncSheetLoaded = 0x4000,
        pncRefreshLocked = 0x8000,
        /// <summary>
        /// pncLeavingPage and pncEnteringPage are separate bits, so each can be disabled by name on
        /// its own.
        /// </summary>
        pncLeavingPage = 0x10000,
        pncEnteringPage = 0x20000,
        pncUpdateImage = 0x40000,
        pncHandleKeyEvent = 0x80000,
        pncSheetClosing = 0x100000,
        pncOpeningDialog = 0x200000,
        pncClosingDialog = 0x400000,
        /// <summary>
        /// 0x800000 is bit 23, the highest used here.
        /// </summary>
        pncMsrmntUpdate = 0x800000,
    }

    /// <summary>
    /// Bit Flags that indicate operation over Project domain objets
    /// </summary>
    [Flags]
    public enum ProjectDomainNotificationCode
    {
        /// <summary>
        /// pdncNone is 0, and ToString gives "pdncNone" for it.
        /// </summary>
        pdncNone = 0x0,
        /// <summary>
        /// Indicates the library tables (Categories and Elements) should be refreshed
        /// </summary>
        pdncRefreshCategories = 0x1,
        /// <summary>
        /// Indicates the project tables should be refreshed
        /// </summary>
        pdncRefreshProject = 0x2,
        /// <summary>
        /// Indicates the sheet tables should be repainted
        /// </summary>
        pdncRefreshSheets = 0x4,
        /// <summary>
        /// Indicates the title of the project should be refreshed (after some edition)
        /// </summary>
        pdncRefreshTitle = 0x8,
        /// <summary>
        /// Indicates the project views should refresh its content
        /// </summary>
        pdncRefreshAll = 0x10,
        /// <summary>
        /// The value 0x20 is not assigned in this enum, so pdncCloseProject starts at 0x40.
        /// </summary>
        pdncCloseProject = 0x40,
        /// <summary>
        /// Indicates that the work packages are modified
        /// </summary>
        pdncRefreshWPs = 0x80,
        /// <summary>
        /// Indicates that the rebar schedule is modified
        /// </summary>
        pdncRefreshRebars = 0x100,
        /// <summary>
        /// pdncProjectClosing and pdncCloseProject are distinct bits and distinct names.
        /// </summary>
        pdncProjectClosing = 0x200,
        pdncSaveProject = 0x400
    }
    /// <summary>
    /// Bit Flags that indicate operation over a Lybrary´s or Repositorie´s objects
    /// </summary>
    [Flags]
    public enum LibraryNotificationCode
    {
        /// <summary>
        /// Indicates no operation.
        /// </summary>
        lncNone = 0x0,
        /// <summary>
        /// Indicates all library´s tables (categories, items etc.) should be cleaned.
        /// </summary>
        lncClearTables = 0x1,
        /// <summary>
        /// Asks the shared library data to return itself in RetData.
        /// </summary>
        AskLibData = 0x2,
        /// <summary>
        /// Indicates library data were imported, so views of the library should be refreshed.
        /// </summary>
        Refresh = 0x4,
        /// <summary>
        /// Indicates a new library was filled with its default data.
        /// </summary>
        ltcDefaultDataLoaded = 0x8
    }
    /// <summary>
    /// Represents a Notification message, use by NotificationManager's SendNotification method
    /// </summary>
    public class ApplicationNotificationMessage : INotificationMessage
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="code"></param>
        /// <param name="data"></param>
        public ApplicationNotificationMessage(ApplicationNotificationCode code, object data)
        {
            // RetData starts at null, so GetData treats the message as unanswered until a client
            // fills it.
            Code = code;
            Data = data;
            RetData = null;
        }
        public string CodeStr()
        {
            return Code.ToString();
        }
        /// <summary>
        /// Gets / Sets the code of the message
        /// </summary>
        public ApplicationNotificationCode Code { get; set; }
        /// <summary>
        /// Gets / Sets the data object
        /// </summary>
        public object Data { get; set; }
        /// <summary>
        /// Gets / Sets a value that will be filled by the receiving client
        /// </summary>
        public object RetData { get; set; }
    }

    /// <summary>
    /// Represents a Notification message, use by NotificationManager's SendNotification method
    /// </summary>
    public class HostAppNotificationMessage : INotificationMessage
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="code"></param>
        /// <param name="data"></param>
        public HostAppNotificationMessage(HostAppNotificationCode code, object data)
        {
            Code = code;
            Data = data;
            RetData = null;
        }
        public string CodeStr()
        {
            return Code.ToString();
        }
        /// <summary>
        /// Gets Sets the code of the notification
        /// </summary>
        public HostAppNotificationCode Code { get; set; }
        /// <summary>
        /// Gets /Sets the data object
        /// </summary>
        public object Data { get; set; }
        /// <summary>
        /// Gets / Sets a value that will be filled by the receiving client
        /// </summary>
        public object RetData { get; set; }
    }

    /// <summary>
    /// Represents a Notification message, use by NotificationManager's SendNotification method
    /// </summary>
    public class SheetNotificationMessage : INotificationMessage
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SheetNotificationMessage()
        {
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Code"></param>
        /// <param name="projId"></param>
        /// <param name="SheetSpec"></param>
        public SheetNotificationMessage(DrawingNotificationCode Code, Guid projId, object SheetSpec)
        {
            // The parameter named Code hides the property, which is why the assignment uses this.
            this.Code = Code;
            ProjId = projId;
            this.SheetSpec = SheetSpec;
            // Data is not a constructor argument and starts at null. Callers set it afterwards
            // when needed.
            Data = null;
            RetData = null;
            // The message starts by saying no other sheet is replacing the current one.
            ReplacingDrawing = false;
        }
        public string CodeStr()
        {
            return Code.ToString();
        }
        /// <summary>
        /// Gets /Sets the code of the notificaiotn
        /// </summary>
        public DrawingNotificationCode Code { get; set; }
        /// <summary>
        /// Gets /SetsT he id of the project it is been processing
        /// </summary>
        public Guid ProjId { get; set; }
        /// <summary>
        /// Gets /Sets  the sheet that is been processed
        /// </summary>
        public object SheetSpec { get; set; }
        /// <summary>
        /// Indicates if another sheet is replacing the current sheet
        /// </summary>
        public bool ReplacingDrawing { get; set; }
        /// <summary>
        /// Gets / Sets  the object that it is passed as a data to the receiving client
        /// </summary>
        public object Data { get; set; }
        /// <summary>
        /// Gets / Sets value that will be filled be the client who processes the message
        /// </summary>
        public object RetData { get; set; }
    }

    /// <summary>
    /// Represents a Notification message, use by NotificationManager's SendNotification method
    /// </summary>
    public class ProjectViewNotificationMessage : INotificationMessage
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="code"></param>
        /// <param name="projId"></param>
        /// <param name="data"></param>
        public ProjectViewNotificationMessage(ProjectViewNotificationCode code, Guid projId, object data)
        {
            // projId tells clients which project the view notice concerns. Guid.Empty is stored as
            // given.
            Code = code;
            ProjId = projId;
            Data = data;
            RetData = null;
        }

        public string CodeStr()
        {
            return Code.ToString();
        }
        /// <summary>
        /// Gets / Sets the code of the notification
        /// </summary>
        public ProjectViewNotificationCode Code { get; set; }
        /// <summary>
        /// Gets / Sets the id of the project the view connected with the notification is processing
        /// </summary>
        public Guid ProjId { get; set; }
        /// <summary>
        /// Gets / Sets the object that is been processed
        /// </summary>
        public object Data { get; set; }
        /// <summary>
        /// Gets / Sets the value that will return the client who processes the notification
        /// </summary>
        public object RetData { get; set; }
    }

    /// <summary>
    /// Represents a Notification message, use by NotificationManager's SendNotification method
    /// </summary>
    public class ProjectDomainNotificationMessage : INotificationMessage
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="code"></param>
        /// <param name="projId"></param>
        /// <param name="data"></param>
        public ProjectDomainNotificationMessage(ProjectDomainNotificationCode code, Guid projId, object data)
        {
            // As in the other messages, RetData is reset so GetData can detect a client's answer.
            Code = code;
            ProjId = projId;
            Data = data;
            RetData = null;
        }
        public string CodeStr()
        {
            return Code.ToString();
        }
        /// <summary>
        /// Gets / Sets the code of the notification
        /// </summary>
        public ProjectDomainNotificationCode Code { get; set; }
        /// <summary>
        /// Gets / Sets the id of the project the domain object connected with the notification is processing
        /// </summary>
        public Guid ProjId { get; set; }
        /// <summary>
        /// Gets / Sets the object that is been processed
        /// </summary>
        public object Data { get; set; }
        /// <summary>
        /// Gets / Sets  the value that will return the client who processes the notification
        /// </summary>
        public object RetData { get; set; }
    }

    /// <summary>
    /// Represents a Notification message, use by NotificationManager's SendNotification method
    /// </summary>
    public class LibraryNotificationMessage : INotificationMessage
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="code"></param>
        /// <param name="data"></param>
        public LibraryNotificationMessage(LibraryNotificationCode code, object data)
        {
            Code = code;
            Data = data;
            RetData = null;
        }
        public string CodeStr()
        {
            return Code.ToString();
        }
        /// <summary>
        /// Gets / Sets  the code of the message
        /// </summary>
        public LibraryNotificationCode Code { get; set; }
        /// <summary>
        /// Gets / Sets  the data object
        /// </summary>
        public object Data { get; set; }
        /// <summary>
        /// Gets / Sets  a data value that one client will return in the notification´s message
        /// </summary>
        public object RetData { get; set; }
    }

    /// <summary>
    /// Bit Flags that indicate a diferent modification on measurements
    /// </summary>
    [Flags]
    public enum MeasurementNotificationCode
    {
        /// <summary>
        /// With [Flags], ToString of 1 or 2 prints a number, because neither bit alone has a name.
        /// </summary>
        mncNone = 0x0,
        /// <summary>
        /// 0x3 is bits 0 and 1 together. Only the exact value 3 prints as "mncSave".
        /// </summary>
        mncSave = 0x3
    }

    /// <summary>
    /// Represents a Notification message, use by NotificationManager's SendNotification method
    /// </summary>
    public class MeasurementNotificationMessage : INotificationMessage
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="projId"></param>
        public MeasurementNotificationMessage(Guid projId)
        {
            // Code is not set here, so it stays mncNone and CodeStr returns "mncNone" until a
            // caller assigns it.
            ProjId = projId;
            RetData = null;
        }
        public string CodeStr()
        {
            return Code.ToString();
        }
        /// <summary>
        /// Gets / Sets  the code of the notification
        /// </summary>
        public MeasurementNotificationCode Code { get; set; }
        /// <summary>
        /// Gets / Sets  the id of the project the measurement domain connected with the notification is processing
        /// </summary>
        public Guid ProjId { get; set; }
        /// <summary>
        /// Gets / Sets the id of the measurement that is been processing
        /// </summary>
        public Guid MsrmntGID { get; set; }
        /// <summary>
        /// This string takes no part in CodeStr, so it does not affect disabling by name.
        /// </summary>
        public string flags { get; set; }
        /// <summary>
        /// Gets / Sets a value that will be return by the client who processed the message
        /// </summary>
        public object RetData { get; set; }
    }

    /// <summary>
    /// Defines the different operations on sheet level
    /// </summary>
    [Flags]
    public enum SheetOperationNotificationCode
    {
        /// <summary>
        /// sncNone is 0, and ToString gives "sncNone".
        /// </summary>
        sncNone = 0x0,
        /// <summary>
        /// Will be triggered when a change on a figure will happen. Sends the name of the figure modified
        /// </summary>
        sncFigureModified = 0x01
    }

    /// <summary>
    /// Represents a Notification message, use by NotificationManager's SendNotification method
    /// </summary>
    public class SheetOperationNotificationMessage : INotificationMessage
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="code"></param>
        /// <param name="projId"></param>
        /// <param name="data"></param>
        public SheetOperationNotificationMessage(SheetOperationNotificationCode code, Guid projId, object data)
        {
            // The data argument is stored in Obj. This message has no Data property.
            ProjId = projId;
            Code = code;
            Obj = data;
            // PropertyName is left null unless the caller sets it.
            RetData = null;
        }
        public string CodeStr()
        {
            return Code.ToString();
        }
        /// <summary>
        /// Gets / Sets  the code of the notification message
        /// </summary>
        public SheetOperationNotificationCode Code { get; set; }
        /// <summary>
        /// Gets / Sets  the id the project that the operation relates to
        /// </summary>
        public Guid ProjId { get; set; }
        /// <summary>
        /// Gets  / Sets  a value that it will be retrieved
        /// </summary>
        public object RetData { get; set; }
        /// <summary>
        /// Gets / Sets the figure that was modified in the document
        /// </summary>
        public object Obj { get; set; }
        /// <summary>
        /// Gets / Sets  the property that was modified
        /// </summary>
        public string PropertyName { get; set; }
    }
}
