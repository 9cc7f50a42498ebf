/*
 * Keeps one ready-made PropertyChangedEventArgs for each property name used in change
 * notifications, as static readonly fields whose identifiers repeat the strings they carry. A
 * class raising PropertyChanged can hand one of these shared instances to its handlers instead of
 * building new event args on every change, so the 270 objects created once here serve every
 * notification that uses them. The type initializer fills all fields together, and nothing in the
 * class reassigns them afterwards. At runtime only the PropertyName string links a field to a
 * listener; the field's identifier plays no part.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
internal static class fi
{
    /// <summary>
    /// Listeners compare the string literal, not the field identifier, with the name of the
    /// property they watch, and the compiler never checks the two against each other. Renaming a
    /// property therefore means editing this literal as well, while renaming only the field changes
    /// nothing a listener sees. A view watching ActualGroupName hears nothing once the literal
    /// stops matching the property's spelling. One instance can be shared by every sender, because
    /// the args hold only this name and no reference to whoever raised them, and PropertyName
    /// cannot be set after construction.
    /// </summary>
    internal static readonly PropertyChangedEventArgs ActualGroupName = new PropertyChangedEventArgs("ActualGroupName");
    /// <summary>
    /// The args carry a name and never a value, so a listener receiving AddNewParam must read the
    /// property from the sender itself. The backing value therefore has to be stored before these
    /// args are raised; raising first would let the listener read the old value.
    /// </summary>
    internal static readonly PropertyChangedEventArgs AddNewParam = new PropertyChangedEventArgs("AddNewParam");
    internal static readonly PropertyChangedEventArgs Address = new PropertyChangedEventArgs("Address");
    /// <summary>
    /// AlarmMax and AlarmMaxValue are separate names, and raising one tells no listener about the
    /// other. A setter that changes both properties, or a getter that derives one from the other,
    /// needs each matching instance raised. The same holds for the AlarmMin pair below and for the
    /// Warning pairs near the end of the class.
    /// </summary>
    internal static readonly PropertyChangedEventArgs AlarmMax = new PropertyChangedEventArgs("AlarmMax");
    internal static readonly PropertyChangedEventArgs AlarmMaxValue = new PropertyChangedEventArgs("AlarmMaxValue");
    internal static readonly PropertyChangedEventArgs AlarmMin = new PropertyChangedEventArgs("AlarmMin");
    internal static readonly PropertyChangedEventArgs AlarmMinValue = new PropertyChangedEventArgs("AlarmMinValue");
    internal static readonly PropertyChangedEventArgs ArchiveBegin = new PropertyChangedEventArgs("ArchiveBegin");
    internal static readonly PropertyChangedEventArgs ArchiveBeginDate = new PropertyChangedEventArgs("ArchiveBeginDate");
    internal static readonly PropertyChangedEventArgs ArchiveEnd = new PropertyChangedEventArgs("ArchiveEnd");
    internal static readonly PropertyChangedEventArgs ArchiveEndDate = new PropertyChangedEventArgs("ArchiveEndDate");
    internal static readonly PropertyChangedEventArgs Archiving = new PropertyChangedEventArgs("Archiving");
    internal static readonly PropertyChangedEventArgs ArchivingStopped = new PropertyChangedEventArgs("ArchivingStopped");
    internal static readonly PropertyChangedEventArgs AttemptIndex = new PropertyChangedEventArgs("AttemptIndex");
    internal static readonly PropertyChangedEventArgs AverageDay = new PropertyChangedEventArgs("AverageDay");
    internal static readonly PropertyChangedEventArgs AverageHour = new PropertyChangedEventArgs("AverageHour");
    internal static readonly PropertyChangedEventArgs AvialableDays = new PropertyChangedEventArgs("AvialableDays");
    /// <summary>
    /// For a property that holds a command object, raising its name makes listeners read the
    /// property again. Without that notification, a listener that already read the earlier object
    /// keeps using it after the property is replaced.
    /// </summary>
    internal static readonly PropertyChangedEventArgs BackCommand = new PropertyChangedEventArgs("BackCommand");
    internal static readonly PropertyChangedEventArgs BeginDateString = new PropertyChangedEventArgs("BeginDateString");
    /// <summary>
    /// Fields are kept in case-insensitive alphabetical order of their names. That places
    /// BLChannels between BeginDateString and BuildAvailable, DNS between DisablePeriod and
    /// DoneExtract, and IRecyclerItem between IpAddress and IsAdmin. Placing new entries by the
    /// same rule makes repeats easy to spot: two fields with one identifier would not compile, but
    /// two identifiers carrying the same string would.
    /// </summary>
    internal static readonly PropertyChangedEventArgs BLChannels = new PropertyChangedEventArgs("BLChannels");
    internal static readonly PropertyChangedEventArgs BuildAvailable = new PropertyChangedEventArgs("BuildAvailable");
    /// <summary>
    /// BusySpace, FreeSpace and TotalSpace each have a Short counterpart further down, and each
    /// counterpart is an independent name. If a short form is computed from its long form, the code
    /// updating the source must raise both; otherwise only the long form is refreshed.
    /// </summary>
    internal static readonly PropertyChangedEventArgs BusySpace = new PropertyChangedEventArgs("BusySpace");
    internal static readonly PropertyChangedEventArgs ButtonText = new PropertyChangedEventArgs("ButtonText");
    internal static readonly PropertyChangedEventArgs ByteOrder = new PropertyChangedEventArgs("ByteOrder");
    internal static readonly PropertyChangedEventArgs CanAddRelay = new PropertyChangedEventArgs("CanAddRelay");
    internal static readonly PropertyChangedEventArgs CancelCommand = new PropertyChangedEventArgs("CancelCommand");
    internal static readonly PropertyChangedEventArgs CanEditPermission = new PropertyChangedEventArgs("CanEditPermission");
    internal static readonly PropertyChangedEventArgs ChannelColor = new PropertyChangedEventArgs("ChannelColor");
    internal static readonly PropertyChangedEventArgs ChannelNumber = new PropertyChangedEventArgs("ChannelNumber");
    internal static readonly PropertyChangedEventArgs ChannelRelays = new PropertyChangedEventArgs("ChannelRelays");
    /// <summary>
    /// For a collection-valued property, raising its name tells listeners to read the property
    /// again, which matters when it now refers to a different collection. Additions and removals
    /// inside an existing collection are not reported by these args; the collection itself has to
    /// announce them if it can.
    /// </summary>
    internal static readonly PropertyChangedEventArgs Channels = new PropertyChangedEventArgs("Channels");
    internal static readonly PropertyChangedEventArgs ChannelSetting = new PropertyChangedEventArgs("ChannelSetting");
    internal static readonly PropertyChangedEventArgs ChannelsSetting = new PropertyChangedEventArgs("ChannelsSetting");
    internal static readonly PropertyChangedEventArgs ChannelState = new PropertyChangedEventArgs("ChannelState");
    internal static readonly PropertyChangedEventArgs ChannelValue = new PropertyChangedEventArgs("ChannelValue");
    internal static readonly PropertyChangedEventArgs ChartData = new PropertyChangedEventArgs("ChartData");
    /// <summary>
    /// Progress values are typically reported many times in a row. Reusing this one instance keeps
    /// each report free of a new allocation, which is the point of caching the args rather than
    /// creating them per call.
    /// </summary>
    internal static readonly PropertyChangedEventArgs ChartLoadProgress = new PropertyChangedEventArgs("ChartLoadProgress");
    internal static readonly PropertyChangedEventArgs Code = new PropertyChangedEventArgs("Code");
    internal static readonly PropertyChangedEventArgs Collection = new PropertyChangedEventArgs("Collection");
    internal static readonly PropertyChangedEventArgs Color = new PropertyChangedEventArgs("Color");
    internal static readonly PropertyChangedEventArgs ColorItems = new PropertyChangedEventArgs("ColorItems");
    internal static readonly PropertyChangedEventArgs CommunicationErrors = new PropertyChangedEventArgs("CommunicationErrors");
    internal static readonly PropertyChangedEventArgs CurrentDir = new PropertyChangedEventArgs("CurrentDir");
    internal static readonly PropertyChangedEventArgs CurrentFile = new PropertyChangedEventArgs("CurrentFile");
    internal static readonly PropertyChangedEventArgs CurrentProgress = new PropertyChangedEventArgs("CurrentProgress");
    /// <summary>
    /// CurrentProgressAndAttempt is its own name, distinct from both CurrentProgress and
    /// AttemptIndex. Raising either of those does not notify this one, so any property built from
    /// other values needs its own args raised whenever one of its sources changes.
    /// </summary>
    internal static readonly PropertyChangedEventArgs CurrentProgressAndAttempt = new PropertyChangedEventArgs("CurrentProgressAndAttempt");
    internal static readonly PropertyChangedEventArgs Data = new PropertyChangedEventArgs("Data");
    internal static readonly PropertyChangedEventArgs DataRateItems = new PropertyChangedEventArgs("DataRateItems");
    internal static readonly PropertyChangedEventArgs DataState = new PropertyChangedEventArgs("DataState");
    internal static readonly PropertyChangedEventArgs DataType = new PropertyChangedEventArgs("DataType");
    internal static readonly PropertyChangedEventArgs Date = new PropertyChangedEventArgs("Date");
    internal static readonly PropertyChangedEventArgs DateRange = new PropertyChangedEventArgs("DateRange");
    internal static readonly PropertyChangedEventArgs DateString = new PropertyChangedEventArgs("DateString");
    internal static readonly PropertyChangedEventArgs DateTimeType = new PropertyChangedEventArgs("DateTimeType");
    internal static readonly PropertyChangedEventArgs DeleteCommand = new PropertyChangedEventArgs("DeleteCommand");
    internal static readonly PropertyChangedEventArgs Description = new PropertyChangedEventArgs("Description");
    internal static readonly PropertyChangedEventArgs DeviceItems = new PropertyChangedEventArgs("DeviceItems");
    internal static readonly PropertyChangedEventArgs DeviceName = new PropertyChangedEventArgs("DeviceName");
    internal static readonly PropertyChangedEventArgs DeviceNameVisibility = new PropertyChangedEventArgs("DeviceNameVisibility");
    internal static readonly PropertyChangedEventArgs DeviceSetting = new PropertyChangedEventArgs("DeviceSetting");
    internal static readonly PropertyChangedEventArgs DialogClose = new PropertyChangedEventArgs("DialogClose");
    internal static readonly PropertyChangedEventArgs DialogFilterItems = new PropertyChangedEventArgs("DialogFilterItems");
    internal static readonly PropertyChangedEventArgs DisablePeriod = new PropertyChangedEventArgs("DisablePeriod");
    internal static readonly PropertyChangedEventArgs DNS = new PropertyChangedEventArgs("DNS");
    internal static readonly PropertyChangedEventArgs DoneExtract = new PropertyChangedEventArgs("DoneExtract");
    internal static readonly PropertyChangedEventArgs DoneState = new PropertyChangedEventArgs("DoneState");
    internal static readonly PropertyChangedEventArgs DownloadProgress = new PropertyChangedEventArgs("DownloadProgress");
    internal static readonly PropertyChangedEventArgs EditNameCommand = new PropertyChangedEventArgs("EditNameCommand");
    internal static readonly PropertyChangedEventArgs EditParamCommand = new PropertyChangedEventArgs("EditParamCommand");
    internal static readonly PropertyChangedEventArgs EnablePeriod = new PropertyChangedEventArgs("EnablePeriod");
    internal static readonly PropertyChangedEventArgs EndDateString = new PropertyChangedEventArgs("EndDateString");
    internal static readonly PropertyChangedEventArgs ErrorCode = new PropertyChangedEventArgs("ErrorCode");
    internal static readonly PropertyChangedEventArgs ErrorMessage = new PropertyChangedEventArgs("ErrorMessage");
    internal static readonly PropertyChangedEventArgs Errors = new PropertyChangedEventArgs("Errors");
    internal static readonly PropertyChangedEventArgs ErrorText = new PropertyChangedEventArgs("ErrorText");
    internal static readonly PropertyChangedEventArgs ErrorVisibility = new PropertyChangedEventArgs("ErrorVisibility");
    internal static readonly PropertyChangedEventArgs EventDialogOpen = new PropertyChangedEventArgs("EventDialogOpen");
    internal static readonly PropertyChangedEventArgs FileImageResourceId = new PropertyChangedEventArgs("FileImageResourceId");
    internal static readonly PropertyChangedEventArgs FileNameVisibility = new PropertyChangedEventArgs("FileNameVisibility");
    internal static readonly PropertyChangedEventArgs Files = new PropertyChangedEventArgs("Files");
    internal static readonly PropertyChangedEventArgs FileSystem = new PropertyChangedEventArgs("FileSystem");
    internal static readonly PropertyChangedEventArgs FileTypeId = new PropertyChangedEventArgs("FileTypeId");
    internal static readonly PropertyChangedEventArgs FilterBeginDate = new PropertyChangedEventArgs("FilterBeginDate");
    internal static readonly PropertyChangedEventArgs FilterData = new PropertyChangedEventArgs("FilterData");
    internal static readonly PropertyChangedEventArgs FilterEndDate = new PropertyChangedEventArgs("FilterEndDate");
    internal static readonly PropertyChangedEventArgs FilterMaxValue = new PropertyChangedEventArgs("FilterMaxValue");
    internal static readonly PropertyChangedEventArgs FilterMinValue = new PropertyChangedEventArgs("FilterMinValue");
    internal static readonly PropertyChangedEventArgs FinishDate = new PropertyChangedEventArgs("FinishDate");
    internal static readonly PropertyChangedEventArgs Format = new PropertyChangedEventArgs("Format");
    internal static readonly PropertyChangedEventArgs FormatDataItems = new PropertyChangedEventArgs("FormatDataItems");
    internal static readonly PropertyChangedEventArgs FreeSpace = new PropertyChangedEventArgs("FreeSpace");
    internal static readonly PropertyChangedEventArgs FullName = new PropertyChangedEventArgs("FullName");
    internal static readonly PropertyChangedEventArgs GateWay = new PropertyChangedEventArgs("GateWay");
    internal static readonly PropertyChangedEventArgs Groups = new PropertyChangedEventArgs("Groups");
    internal static readonly PropertyChangedEventArgs HasAlarms = new PropertyChangedEventArgs("HasAlarms");
    internal static readonly PropertyChangedEventArgs HasUnreadAlarms = new PropertyChangedEventArgs("HasUnreadAlarms");
    internal static readonly PropertyChangedEventArgs HavePermissionForEdit = new PropertyChangedEventArgs("HavePermissionForEdit");
    internal static readonly PropertyChangedEventArgs HaveUpdate = new PropertyChangedEventArgs("HaveUpdate");
    internal static readonly PropertyChangedEventArgs Header = new PropertyChangedEventArgs("Header");
    internal static readonly PropertyChangedEventArgs HeaderDialog = new PropertyChangedEventArgs("HeaderDialog");
    internal static readonly PropertyChangedEventArgs HelloVisibility = new PropertyChangedEventArgs("HelloVisibility");
    internal static readonly PropertyChangedEventArgs Id = new PropertyChangedEventArgs("Id");
    internal static readonly PropertyChangedEventArgs InitModel = new PropertyChangedEventArgs("InitModel");
    internal static readonly PropertyChangedEventArgs Interface = new PropertyChangedEventArgs("Interface");
    internal static readonly PropertyChangedEventArgs IntervalCall = new PropertyChangedEventArgs("IntervalCall");
    internal static readonly PropertyChangedEventArgs Inversion = new PropertyChangedEventArgs("Inversion");
    internal static readonly PropertyChangedEventArgs IpAddress = new PropertyChangedEventArgs("IpAddress");
    /// <summary>
    /// IRecyclerItem and RecyclerItem are different strings that differ only by the leading I.
    /// Picking the wrong field notifies a different property, the intended listener receives
    /// nothing, and no error is raised anywhere.
    /// </summary>
    internal static readonly PropertyChangedEventArgs IRecyclerItem = new PropertyChangedEventArgs("IRecyclerItem");
    internal static readonly PropertyChangedEventArgs IsAdmin = new PropertyChangedEventArgs("IsAdmin");
    internal static readonly PropertyChangedEventArgs IsCancelable = new PropertyChangedEventArgs("IsCancelable");
    internal static readonly PropertyChangedEventArgs IsDhcp = new PropertyChangedEventArgs("IsDhcp");
    internal static readonly PropertyChangedEventArgs IsDisabled = new PropertyChangedEventArgs("IsDisabled");
    internal static readonly PropertyChangedEventArgs IsEditable = new PropertyChangedEventArgs("IsEditable");
    internal static readonly PropertyChangedEventArgs IsEditChannels = new PropertyChangedEventArgs("IsEditChannels");
    internal static readonly PropertyChangedEventArgs IsEditDevice = new PropertyChangedEventArgs("IsEditDevice");
    internal static readonly PropertyChangedEventArgs IsEditModules = new PropertyChangedEventArgs("IsEditModules");
    internal static readonly PropertyChangedEventArgs IsEditPage = new PropertyChangedEventArgs("IsEditPage");
    internal static readonly PropertyChangedEventArgs IsEditUsers = new PropertyChangedEventArgs("IsEditUsers");
    internal static readonly PropertyChangedEventArgs IsEnabled = new PropertyChangedEventArgs("IsEnabled");
    internal static readonly PropertyChangedEventArgs IsError = new PropertyChangedEventArgs("IsError");
    internal static readonly PropertyChangedEventArgs IsFinish = new PropertyChangedEventArgs("IsFinish");
    internal static readonly PropertyChangedEventArgs IsGroupRecord = new PropertyChangedEventArgs("IsGroupRecord");
    /// <summary>
    /// Names are matched as whole strings, so IsLoading does not cover IsLoadingData even though
    /// one is a prefix of the other; each needs its own field raised.
    /// </summary>
    internal static readonly PropertyChangedEventArgs IsLoading = new PropertyChangedEventArgs("IsLoading");
    internal static readonly PropertyChangedEventArgs IsLoadingData = new PropertyChangedEventArgs("IsLoadingData");
    internal static readonly PropertyChangedEventArgs IsMaxMinYSetted = new PropertyChangedEventArgs("IsMaxMinYSetted");
    internal static readonly PropertyChangedEventArgs IsProcessing = new PropertyChangedEventArgs("IsProcessing");
    internal static readonly PropertyChangedEventArgs IsRecord = new PropertyChangedEventArgs("IsRecord");
    internal static readonly PropertyChangedEventArgs IsSaved = new PropertyChangedEventArgs("IsSaved");
    internal static readonly PropertyChangedEventArgs IsSaveModel = new PropertyChangedEventArgs("IsSaveModel");
    internal static readonly PropertyChangedEventArgs IsSelected = new PropertyChangedEventArgs("IsSelected");
    internal static readonly PropertyChangedEventArgs IsTemplateEditable = new PropertyChangedEventArgs("IsTemplateEditable");
    internal static readonly PropertyChangedEventArgs IsUse = new PropertyChangedEventArgs("IsUse");
    internal static readonly PropertyChangedEventArgs IsUser = new PropertyChangedEventArgs("IsUser");
    internal static readonly PropertyChangedEventArgs IsValid = new PropertyChangedEventArgs("IsValid");
    /// <summary>
    /// Generic names such as Items, Name, Value and Data are not tied to one class. Because the
    /// args hold no sender, one instance serves every class that has a property with that name, and
    /// a listener tells classes apart by the sender argument passed alongside the args.
    /// </summary>
    internal static readonly PropertyChangedEventArgs Items = new PropertyChangedEventArgs("Items");
    internal static readonly PropertyChangedEventArgs Key = new PropertyChangedEventArgs("Key");
    internal static readonly PropertyChangedEventArgs Language = new PropertyChangedEventArgs("Language");
    internal static readonly PropertyChangedEventArgs ListGroupChannel = new PropertyChangedEventArgs("ListGroupChannel");
    internal static readonly PropertyChangedEventArgs LoadChannelsTask = new PropertyChangedEventArgs("LoadChannelsTask");
    internal static readonly PropertyChangedEventArgs LoadColorsSet = new PropertyChangedEventArgs("LoadColorsSet");
    internal static readonly PropertyChangedEventArgs LoginFormVisibility = new PropertyChangedEventArgs("LoginFormVisibility");
    internal static readonly PropertyChangedEventArgs LogItems = new PropertyChangedEventArgs("LogItems");
    internal static readonly PropertyChangedEventArgs LowerLimitState = new PropertyChangedEventArgs("LowerLimitState");
    internal static readonly PropertyChangedEventArgs MacAddress = new PropertyChangedEventArgs("MacAddress");
    internal static readonly PropertyChangedEventArgs Mask = new PropertyChangedEventArgs("Mask");
    internal static readonly PropertyChangedEventArgs MaxValue = new PropertyChangedEventArgs("MaxValue");
    internal static readonly PropertyChangedEventArgs MaxY = new PropertyChangedEventArgs("MaxY");
    internal static readonly PropertyChangedEventArgs MeasureType = new PropertyChangedEventArgs("MeasureType");
    internal static readonly PropertyChangedEventArgs Message = new PropertyChangedEventArgs("Message");
    internal static readonly PropertyChangedEventArgs MinValue = new PropertyChangedEventArgs("MinValue");
    internal static readonly PropertyChangedEventArgs MinY = new PropertyChangedEventArgs("MinY");
    internal static readonly PropertyChangedEventArgs ModbusItems = new PropertyChangedEventArgs("ModbusItems");
    internal static readonly PropertyChangedEventArgs Model = new PropertyChangedEventArgs("Model");
    internal static readonly PropertyChangedEventArgs ModelsSetting = new PropertyChangedEventArgs("ModelsSetting");
    internal static readonly PropertyChangedEventArgs Module = new PropertyChangedEventArgs("Module");
    internal static readonly PropertyChangedEventArgs ModuleItems = new PropertyChangedEventArgs("ModuleItems");
    internal static readonly PropertyChangedEventArgs Modules = new PropertyChangedEventArgs("Modules");
    internal static readonly PropertyChangedEventArgs ModulesSetting = new PropertyChangedEventArgs("ModulesSetting");
    internal static readonly PropertyChangedEventArgs Multiplier = new PropertyChangedEventArgs("Multiplier");
    internal static readonly PropertyChangedEventArgs Name = new PropertyChangedEventArgs("Name");
    internal static readonly PropertyChangedEventArgs NameGroup = new PropertyChangedEventArgs("NameGroup");
    internal static readonly PropertyChangedEventArgs NegativeText = new PropertyChangedEventArgs("NegativeText");
    internal static readonly PropertyChangedEventArgs NetworkAddress = new PropertyChangedEventArgs("NetworkAddress");
    internal static readonly PropertyChangedEventArgs Number = new PropertyChangedEventArgs("Number");
    internal static readonly PropertyChangedEventArgs NumberItems = new PropertyChangedEventArgs("NumberItems");
    internal static readonly PropertyChangedEventArgs OpenChannelCommand = new PropertyChangedEventArgs("OpenChannelCommand");
    internal static readonly PropertyChangedEventArgs OpenFilterCommand = new PropertyChangedEventArgs("OpenFilterCommand");
    internal static readonly PropertyChangedEventArgs OpenRelaysSettingCommand = new PropertyChangedEventArgs("OpenRelaysSettingCommand");
    internal static readonly PropertyChangedEventArgs OpenUsb = new PropertyChangedEventArgs("OpenUsb");
    internal static readonly PropertyChangedEventArgs Operator = new PropertyChangedEventArgs("Operator");
    internal static readonly PropertyChangedEventArgs OperatorItems = new PropertyChangedEventArgs("OperatorItems");
    internal static readonly PropertyChangedEventArgs Output = new PropertyChangedEventArgs("Output");
    internal static readonly PropertyChangedEventArgs ParameterCode = new PropertyChangedEventArgs("ParameterCode");
    internal static readonly PropertyChangedEventArgs Parameters = new PropertyChangedEventArgs("Parameters");
    /// <summary>
    /// Raising Password or RepeatPassword puts only the property name in the args; the text itself
    /// never travels with the notification, so a listener must read it from the sender's property.
    /// </summary>
    internal static readonly PropertyChangedEventArgs Password = new PropertyChangedEventArgs("Password");
    internal static readonly PropertyChangedEventArgs PauseCommand = new PropertyChangedEventArgs("PauseCommand");
    internal static readonly PropertyChangedEventArgs PauseVisibility = new PropertyChangedEventArgs("PauseVisibility");
    internal static readonly PropertyChangedEventArgs PlayCommand = new PropertyChangedEventArgs("PlayCommand");
    internal static readonly PropertyChangedEventArgs PlayVisibility = new PropertyChangedEventArgs("PlayVisibility");
    internal static readonly PropertyChangedEventArgs Port = new PropertyChangedEventArgs("Port");
    internal static readonly PropertyChangedEventArgs PositiveText = new PropertyChangedEventArgs("PositiveText");
    internal static readonly PropertyChangedEventArgs Precision = new PropertyChangedEventArgs("Precision");
    internal static readonly PropertyChangedEventArgs ProtocolIsEnable = new PropertyChangedEventArgs("ProtocolIsEnable");
    internal static readonly PropertyChangedEventArgs ProtocolItems = new PropertyChangedEventArgs("ProtocolItems");
    internal static readonly PropertyChangedEventArgs RangeSourceItems = new PropertyChangedEventArgs("RangeSourceItems");
    internal static readonly PropertyChangedEventArgs RangeValue = new PropertyChangedEventArgs("RangeValue");
    internal static readonly PropertyChangedEventArgs RangeValueEnable = new PropertyChangedEventArgs("RangeValueEnable");
    internal static readonly PropertyChangedEventArgs ReadFunction = new PropertyChangedEventArgs("ReadFunction");
    internal static readonly PropertyChangedEventArgs RecyclerItem = new PropertyChangedEventArgs("RecyclerItem");
    internal static readonly PropertyChangedEventArgs Register = new PropertyChangedEventArgs("Register");
    internal static readonly PropertyChangedEventArgs RegisterItems = new PropertyChangedEventArgs("RegisterItems");
    internal static readonly PropertyChangedEventArgs RegisterOrder = new PropertyChangedEventArgs("RegisterOrder");
    internal static readonly PropertyChangedEventArgs Registers = new PropertyChangedEventArgs("Registers");
    /// <summary>
    /// Relay1 through Relay4 are four fixed names with no indexed form in this class. Code that
    /// picks among them by a number must map that number to one of these fields itself, and a fifth
    /// such property would need a fifth field here.
    /// </summary>
    internal static readonly PropertyChangedEventArgs Relay1 = new PropertyChangedEventArgs("Relay1");
    internal static readonly PropertyChangedEventArgs Relay2 = new PropertyChangedEventArgs("Relay2");
    internal static readonly PropertyChangedEventArgs Relay3 = new PropertyChangedEventArgs("Relay3");
    internal static readonly PropertyChangedEventArgs Relay4 = new PropertyChangedEventArgs("Relay4");
    internal static readonly PropertyChangedEventArgs RelayOutputItems = new PropertyChangedEventArgs("RelayOutputItems");
    internal static readonly PropertyChangedEventArgs Relays = new PropertyChangedEventArgs("Relays");
    internal static readonly PropertyChangedEventArgs RepeatPassword = new PropertyChangedEventArgs("RepeatPassword");
    internal static readonly PropertyChangedEventArgs ResultMessage = new PropertyChangedEventArgs("ResultMessage");
    internal static readonly PropertyChangedEventArgs RootDir = new PropertyChangedEventArgs("RootDir");
    internal static readonly PropertyChangedEventArgs RtuDialog = new PropertyChangedEventArgs("RtuDialog");
    internal static readonly PropertyChangedEventArgs SaveButtonEnabled = new PropertyChangedEventArgs("SaveButtonEnabled");
    internal static readonly PropertyChangedEventArgs SaveButtonVisibility = new PropertyChangedEventArgs("SaveButtonVisibility");
    internal static readonly PropertyChangedEventArgs SaveCommand = new PropertyChangedEventArgs("SaveCommand");
    /// <summary>
    /// The Scale-prefixed names are distinct from the unprefixed ones, so ScaleMaxY and MaxY, or
    /// ScaleMin and MinValue, are notified separately. A change that moves both a value and its
    /// scaled counterpart must raise both fields.
    /// </summary>
    internal static readonly PropertyChangedEventArgs ScaleBeginX = new PropertyChangedEventArgs("ScaleBeginX");
    internal static readonly PropertyChangedEventArgs ScaleEndX = new PropertyChangedEventArgs("ScaleEndX");
    internal static readonly PropertyChangedEventArgs ScaleMax = new PropertyChangedEventArgs("ScaleMax");
    internal static readonly PropertyChangedEventArgs ScaleMaxY = new PropertyChangedEventArgs("ScaleMaxY");
    internal static readonly PropertyChangedEventArgs ScaleMin = new PropertyChangedEventArgs("ScaleMin");
    internal static readonly PropertyChangedEventArgs ScaleMinY = new PropertyChangedEventArgs("ScaleMinY");
    internal static readonly PropertyChangedEventArgs ScreenType = new PropertyChangedEventArgs("ScreenType");
    internal static readonly PropertyChangedEventArgs ScrollPosition = new PropertyChangedEventArgs("ScrollPosition");
    internal static readonly PropertyChangedEventArgs Select = new PropertyChangedEventArgs("Select");
    internal static readonly PropertyChangedEventArgs SelectedChannelNumber = new PropertyChangedEventArgs("SelectedChannelNumber");
    internal static readonly PropertyChangedEventArgs SelectedDataRate = new PropertyChangedEventArgs("SelectedDataRate");
    internal static readonly PropertyChangedEventArgs SelectedFormat = new PropertyChangedEventArgs("SelectedFormat");
    internal static readonly PropertyChangedEventArgs SelectedIndex = new PropertyChangedEventArgs("SelectedIndex");
    internal static readonly PropertyChangedEventArgs SelectedItem = new PropertyChangedEventArgs("SelectedItem");
    internal static readonly PropertyChangedEventArgs SelectedModule = new PropertyChangedEventArgs("SelectedModule");
    internal static readonly PropertyChangedEventArgs SelectedProtocol = new PropertyChangedEventArgs("SelectedProtocol");
    internal static readonly PropertyChangedEventArgs SelectedRegister = new PropertyChangedEventArgs("SelectedRegister");
    internal static readonly PropertyChangedEventArgs SelectedSerialSetup = new PropertyChangedEventArgs("SelectedSerialSetup");
    internal static readonly PropertyChangedEventArgs SelectedUser = new PropertyChangedEventArgs("SelectedUser");
    internal static readonly PropertyChangedEventArgs SelectGroupCommand = new PropertyChangedEventArgs("SelectGroupCommand");
    internal static readonly PropertyChangedEventArgs SerialSetupItems = new PropertyChangedEventArgs("SerialSetupItems");
    internal static readonly PropertyChangedEventArgs SetMaxMinYCommand = new PropertyChangedEventArgs("SetMaxMinYCommand");
    internal static readonly PropertyChangedEventArgs ShortBusySpace = new PropertyChangedEventArgs("ShortBusySpace");
    internal static readonly PropertyChangedEventArgs ShortFreeSpace = new PropertyChangedEventArgs("ShortFreeSpace");
    internal static readonly PropertyChangedEventArgs ShortTotalSpace = new PropertyChangedEventArgs("ShortTotalSpace");
    internal static readonly PropertyChangedEventArgs ShowAlarmMax = new PropertyChangedEventArgs("ShowAlarmMax");
    internal static readonly PropertyChangedEventArgs ShowAlarmMin = new PropertyChangedEventArgs("ShowAlarmMin");
    internal static readonly PropertyChangedEventArgs ShowTitle = new PropertyChangedEventArgs("ShowTitle");
    internal static readonly PropertyChangedEventArgs ShowValue = new PropertyChangedEventArgs("ShowValue");
    internal static readonly PropertyChangedEventArgs ShowWarningMax = new PropertyChangedEventArgs("ShowWarningMax");
    internal static readonly PropertyChangedEventArgs ShowWarningMin = new PropertyChangedEventArgs("ShowWarningMin");
    internal static readonly PropertyChangedEventArgs SingInCommand = new PropertyChangedEventArgs("SingInCommand");
    /// <summary>
    /// SomeValueChanged is a name like any other here. It reaches only listeners watching a
    /// property spelled exactly that way and tells no one which other values changed.
    /// </summary>
    internal static readonly PropertyChangedEventArgs SomeValueChanged = new PropertyChangedEventArgs("SomeValueChanged");
    internal static readonly PropertyChangedEventArgs Start = new PropertyChangedEventArgs("Start");
    internal static readonly PropertyChangedEventArgs StartDate = new PropertyChangedEventArgs("StartDate");
    internal static readonly PropertyChangedEventArgs TcpDialog = new PropertyChangedEventArgs("TcpDialog");
    internal static readonly PropertyChangedEventArgs TextFinishDate = new PropertyChangedEventArgs("TextFinishDate");
    internal static readonly PropertyChangedEventArgs TextStartDate = new PropertyChangedEventArgs("TextStartDate");
    internal static readonly PropertyChangedEventArgs Time = new PropertyChangedEventArgs("Time");
    internal static readonly PropertyChangedEventArgs TimeOut = new PropertyChangedEventArgs("TimeOut");
    internal static readonly PropertyChangedEventArgs Title = new PropertyChangedEventArgs("Title");
    internal static readonly PropertyChangedEventArgs TitleDialog = new PropertyChangedEventArgs("TitleDialog");
    internal static readonly PropertyChangedEventArgs TotalSpace = new PropertyChangedEventArgs("TotalSpace");
    internal static readonly PropertyChangedEventArgs Type = new PropertyChangedEventArgs("Type");
    internal static readonly PropertyChangedEventArgs UpperLimitState = new PropertyChangedEventArgs("UpperLimitState");
    /// <summary>
    /// The Usb-prefixed names stand apart from their unprefixed look-alikes, such as
    /// UsbBuildAvailable and BuildAvailable, or UsbPositiveText and PositiveText. Raising one
    /// leaves listeners of the other untouched.
    /// </summary>
    internal static readonly PropertyChangedEventArgs UsbBuildAvailable = new PropertyChangedEventArgs("UsbBuildAvailable");
    internal static readonly PropertyChangedEventArgs UsbDays = new PropertyChangedEventArgs("UsbDays");
    internal static readonly PropertyChangedEventArgs UsbInfo = new PropertyChangedEventArgs("UsbInfo");
    internal static readonly PropertyChangedEventArgs UsbPositiveText = new PropertyChangedEventArgs("UsbPositiveText");
    internal static readonly PropertyChangedEventArgs UsbType = new PropertyChangedEventArgs("UsbType");
    internal static readonly PropertyChangedEventArgs UsbVersion = new PropertyChangedEventArgs("UsbVersion");
    internal static readonly PropertyChangedEventArgs UserName = new PropertyChangedEventArgs("UserName");
    internal static readonly PropertyChangedEventArgs UsersSetting = new PropertyChangedEventArgs("UsersSetting");
    internal static readonly PropertyChangedEventArgs Uuid = new PropertyChangedEventArgs("Uuid");
    internal static readonly PropertyChangedEventArgs Validations = new PropertyChangedEventArgs("Validations");
    internal static readonly PropertyChangedEventArgs Value = new PropertyChangedEventArgs("Value");
    internal static readonly PropertyChangedEventArgs Version = new PropertyChangedEventArgs("Version");
    internal static readonly PropertyChangedEventArgs WaitExtract = new PropertyChangedEventArgs("WaitExtract");
    internal static readonly PropertyChangedEventArgs WaitState = new PropertyChangedEventArgs("WaitState");
    /// <summary>
    /// The Warning fields follow the same pattern as the Alarm fields. The limit flag, its Value
    /// counterpart and the matching Show field are three separate names, so changing a limit value
    /// raises nothing for the Show flag unless the setter raises that field too.
    /// </summary>
    internal static readonly PropertyChangedEventArgs WarningMax = new PropertyChangedEventArgs("WarningMax");
    internal static readonly PropertyChangedEventArgs WarningMaxValue = new PropertyChangedEventArgs("WarningMaxValue");
    internal static readonly PropertyChangedEventArgs WarningMin = new PropertyChangedEventArgs("WarningMin");
    internal static readonly PropertyChangedEventArgs WarningMinValue = new PropertyChangedEventArgs("WarningMinValue");
    /// <summary>
    /// A new entry follows the same pattern: a static readonly field whose identifier and literal
    /// both match the property's spelling, placed by the ordering rule. The type initializer
    /// creates it alongside the others, so no further registration step exists in this class.
    /// </summary>
    internal static readonly PropertyChangedEventArgs WriteToDb = new PropertyChangedEventArgs("WriteToDb");
}
