/*
 * Sets up the MvvmCross Android app. It lists the assemblies searched for layout widgets,
 * registers custom binding targets and creates the AppCompat presenter. In InitializeFirstChance
 * it builds and wires the app's object graph: databases, facades, event loggers, USB export,
 * updates and users, all registered as IoC singletons. Database managers are opened before any
 * service gets them, and the export controller is wired to settings and password changes. Polling
 * and timers start only at the end of InitializeFirstChance. InitializeLastChance then resolves
 * the group manager registered earlier to build the custom navigation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Android.Content;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Microsoft.AppCenter.Crashes;
using MvvmCross;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Platforms.Android.Views;
using Registrator.Core;
using Registrator.Core.Communication;
using Registrator.Core.Managment;
using Registrator.Core.Models;
using Registrator.Core.EventLog;
using Registrator.Core.Manager;
using Registrator.Core.Service;
using Registrator.Core.Settings;
using Registrator.Core.Templates;
using Registrator.Core.Triggers;
using Registrator.Core.Usb;
using Registrator.Core.Users;
using Registrator.DAL.Db.Manager;
using Registrator.DAL.Db.Models;
using Registrator.DAL.Exporter;
using Registrator.DAL.Sync;
using Registrator.Droid.Bindings;
using Registrator.Droid.Customs;
using Registrator.Droid.Fragments;
using Registrator.Droid.Services;
using Registrator.Export;
using Registrator.UI;
using Registrator.UI.Services;
using Registrator.UI.SingleModel;

namespace Registrator.Droid
{
	[SuppressMessage("ReSharper", "ClassNeverInstantiated.Global")]
	public class Setup : MvxAppCompatSetup<UI.App>
	{
		/// <summary>
		/// Assigned near the end of InitializeFirstChance, after the template facade that captures
		/// it in its restart callback; the null-conditional call in that callback makes an early
		/// callback a no-op instead of a NullReferenceException.
		/// </summary>
		private IManagmentFacade _managmentFacade;

		/// <summary>
		/// Static, so one list is shared across the process rather than per Setup instance; this
		/// class only creates it and never adds to it.
		/// </summary>
		public static List<Android.App.Activity> ActivityList { get; } = new List<Android.App.Activity>();
		
		protected override IEnumerable<Assembly> AndroidViewAssemblies 
		{
			get
			{
				// Starts from the base assemblies and appends the ones containing each support,
				// design and MvvmCross widget type, so their class names can be resolved when
				// layouts are inflated; duplicates are not filtered, so two types from one
				// assembly add it twice.
				var list = new List<Assembly>(base.AndroidViewAssemblies);
				list.Add(typeof(NavigationView).Assembly); // Navigation
				list.Add(typeof(CoordinatorLayout).Assembly); // CoordinatorLayout
				list.Add(typeof(FloatingActionButton).Assembly);
				list.Add(typeof(Android.Support.V7.Widget.Toolbar).Assembly); // Toolbar
				list.Add(typeof(Android.Support.V4.Widget.DrawerLayout).Assembly);
				list.Add(typeof(Android.Support.V4.View.ViewPager).Assembly);
				list.Add(typeof(MvxRecyclerView).Assembly);
				list.Add(typeof(MvxSwipeRefreshLayout).Assembly);
				list.Add(typeof(Android.Support.Design.BottomAppBar.BottomAppBar).Assembly);
				list.Add(typeof(MvvmCross.Droid.Support.V7.AppCompat.Widget.MvxAppCompatRadioGroup).Assembly);
				list.Add(typeof(MvvmCross.Platforms.Android.Binding.Views.MvxDatePicker).Assembly);
				list.Add(typeof(MvvmCross.Platforms.Android.Binding.Views.MvxTimePicker).Assembly);

				return list;
			}
		}

	protected override void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
	{
		// The AppCompat helper and the base defaults are registered first, and the custom
		// factories after them, so the custom ones are added on top of the stock set.
		MvvmCross.Droid.Support.V7.AppCompat.MvxAppCompatSetupHelper.FillTargetFactories(registry);
		base.FillTargetFactories(registry);

		// A binding name may be registered more than once for different view types, as
		// "CustomProgress" is here for ProgressBar and for TextView; each registration is keyed by
		// name plus view type.
		registry.RegisterFactory(new MvxCustomBindingFactory<ProgressBar>(
			"CustomProgress",
			view => new ProgressBarTargetBinding(view)));
		
		registry.RegisterFactory(new MvxCustomBindingFactory<TextView>(
			"CustomProgress",
			view => new ProgressTextTargetBinding(view)));
		
		registry.RegisterFactory(new MvxCustomBindingFactory<TextView>(
			"CustomProgressAndAttempt",
			view => new ProgressAndAttemptTextTargetBinding(view)));

		registry.RegisterFactory(new MvxCustomBindingFactory<MvvmCross.Droid.Support.V7.AppCompat.Widget.MvxAppCompatSpinner>(
			"Enabled",
			view => new MvxEnableTargetBinding(view)));
		
		registry.RegisterFactory(new MvxCustomBindingFactory<CheckBox>(
			"Enabled",
			view => new MvxEnableTargetBinding(view)));
		
		// The view type for this overload is taken from the lambda's parameter type, here
		// ValidationView.
		registry.RegisterCustomBindingFactory(
			"ValidateText",
			(ValidationView view) => new EditTextValidationViewBindingValue(view));
		
		registry.RegisterCustomBindingFactory(
			"ValidateErrorMsg",
			(ValidationView view) => new EditTextValidationViewBindingErrorMsg(view));
		
		registry.RegisterCustomBindingFactory(
			"IsValidate",
			(ValidationView view) => new EditTextValidationViewBindingIsValidate(view));
	
		registry.RegisterCustomBindingFactory(
			"IsEnableLimit",
			(EditLimitValidationView view) => new EditTextValidationViewBindingEnable(view));
		
		registry.RegisterFactory(new MvxCustomBindingFactory<View>(
			"CustomVisibility",
			view => new CustomVisibilityTargetBinding(view)));
	
		registry.RegisterFactory(new MvxCustomBindingFactory<View>(
			"GoneVisibility",
			view => new GoneVisibilityTargetBinding(view)));

		registry.RegisterFactory(new MvxCustomBindingFactory<ValueChangePicture>(
			"ChannelState",
			view => new TemperaturePictureTargetBinding(view)));
		
		registry.RegisterFactory(new MvxCustomBindingFactory<RelayPicture>(
			"RelayState",
			view => new RelayPictureTargetBinding(view)));

		registry.RegisterFactory(new MvxCustomBindingFactory<ChannelConstraintLayout>(
			"ChannelState",
			view => new ChannelConstraintLayoutTargetBinding(view)));
		
		registry.RegisterFactory(new MvxCustomBindingFactory<View>(
			"ChannelErrorState",
			view => new ChannelCommunicationErrorsTargetBinding(view)));

		registry.RegisterCustomBindingFactory("TextColor",
			(TextView textView) => new TextColorBinding(textView));

		registry.RegisterCustomBindingFactory(
			"Color",
			(View view) => new ViewColorTargetBinding(view));

		// A separate pair for MaterialButton, alongside the general View registration of the same
		// "Color" name just above.
		registry.RegisterCustomBindingFactory(
			"Color",
			(Android.Support.Design.Button.MaterialButton view) => new ViewColorTargetBinding(view));

		registry.RegisterCustomBindingFactory(
			"Enabled",
			(EditText view) => new EditTextEnableTargetBinding(view));

		registry.RegisterCustomBindingFactory(
			"Enabled",
			(EditTextValidationView view) => new EditTextEnableTargetBinding(view));
		
		// Registers a "Text" target for EditText under the same name-and-type key scheme as the
		// other custom factories.
		registry.RegisterCustomBindingFactory(
			"Text",
			(EditText view) => new EditTextDoubleTargetBinding(view));
		
		registry.RegisterCustomBindingFactory(
			"UsbState",
			(TextView view) => new UsbStateTargetBinding(view));
		
		registry.RegisterCustomBindingFactory(
			"UsbState",
			(ImageView view) => new UsbStateTargetBinding(view));
		
		registry.RegisterCustomBindingFactory(
			"SpinnerSelected",
			(View view) => new SpinnerSelectedTargetBinding(view));

		registry.RegisterCustomBindingFactory(
			"Text",
			(EventView view) => new EventViewTargetBinding(view));
	}

		protected override IMvxAndroidViewPresenter CreateViewPresenter()
		{
			// Uses the same extended assembly list as view lookup, so the presenter can find views
			// in every assembly added above.
			return new MvxAppCompatViewPresenter(AndroidViewAssemblies);
		}

		protected override void InitializeFirstChance()
		{
			// Base setup runs first; everything below is plain construction plus IoC registration,
			// so its order is what sets up the dependencies.
			base.InitializeFirstChance();
			
			// Some paths come from static members of PathService (AppPath, TemplatesPath,
			// InfoPath, UpdatePath) and others from this instance.
			var pathService = new PathService();
			var fileService = new FileService(PathService.AppPath); 
			
			// Регистрация БД
			var deviceDb = new DeviceDbManager(pathService.DeviceDbPath);
			var channelDb = new ChannelDbManager(pathService.ChannelDbPath);
			var channelConfDb = new DataConfDbManager(pathService.ChannelConfDbPath);
			var dataDb = new DataDbManager(pathService.DataDbPath);
			var relayDb = new RelayDbManager(pathService.RelayConfDbPath);
			var relayDataDb = new RelayDataDbManager(pathService.RelayDataDbPath);
			var eventDataDb = new EventDataDbManager(pathService.EventDataDbPath);
			var triggerDb = new TriggerDbManager(pathService.EventDataDbPath);
			var alarmDb = new AlarmDbManager(pathService.AlarmDbPath);
			var userDb = new UserDbManager(pathService.UserDbPath);

			// Открываем БД
			deviceDb.Open();
			// Every manager is opened before the first object that receives it is constructed, so
			// nothing below sees a closed database.
			channelDb.Open();
			channelConfDb.Open();
			dataDb.Open();
			relayDb.Open();
			relayDataDb.Open();
			eventDataDb.Open();
			triggerDb.Open();
			alarmDb.Open();
			userDb.Open();
			
			// Receives nine of the ten managers; the user database goes only to UserManager.
			var dataControlService = new DataControlService(deviceDb, channelDb, channelConfDb, dataDb, relayDb,
				relayDataDb, alarmDb, eventDataDb, triggerDb);
			Mvx.IoCProvider.RegisterSingleton<IDataControlService>(dataControlService);
			
			// Регистрация сервиса шаблонов
			var templateLoader = new TemplatesLoader(new ResourceContentService("Registrator.Core.EmbeddedResource"), "TemplatesList.json");
			var templateManager =
				new EditableTemplateManager(new FileService(
					PathService.TemplatesPath));
	
			// The restart callback reads _managmentFacade when it runs, not when it is created, so
			// template changes can restart polling once the facade exists.
			var templateManagmentFacade = new TemplateManagmentFacade(templateLoader, templateManager, deviceDb, channelDb,
				() =>
				{
					_managmentFacade?.RestartUpdate();
				});
	
			// Класс для работы с USB
			var usbFacade = new UsbFacade();
			
			// Регистрация настроек программы
			var systemSettings = new SystemSettings(new FileService(PathService.InfoPath), pathService.SystemSettingsFileName,
				pathService.ResetCounterFileName);
			
			// Информация об обновлениях системы
			var updateInfo = new ActualVersionManager(
				new FileService(PathService.UpdatePath), pathService.ActualVersionFileName);
			
			// The admin password is the last five characters of the factory number: "12345678"
			// gives "45678" via Substring(8 - 5, 5). A null number or one shorter than five
			// characters yields null, and the ?? falls back to the fixed default string.
			var userManager = new UserManager(userDb, fileService, "Администратор", GetAdminPassword(systemSettings.FactoryNumber));
		
			// This single configuration manager is shared by the settings sync manager and the
			// export controller.
			var confDbAll = new ConfDbManager(channelDb, deviceDb, relayDb, null);
			var settingsFacade = new SettingsFacade(new SettingsSyncManager(confDbAll), fileService, templateManagmentFacade, systemSettings);
			
			// Ticks are taken once at startup; DeviceName is written again by SetupSettings
			// whenever settings change, and the export controller holds this same object.
			var registratorInfo = new RegistratorInfo(DateTime.Now.Ticks, systemSettings.FactoryNumber, systemSettings.MacAddress, updateInfo.FormatterVersionBuild, settingsFacade.DeviceName);
	
			var exporter = InitExporter(registratorInfo, usbFacade, systemSettings, settingsFacade, confDbAll, dataDb, channelConfDb, eventDataDb, userManager);
			var usbSerialFacade = new UsbSerialFacade(Android.App.Application.Context);
	
			// Only a non-editable user's password change rebuilds the Excel export configuration;
			// edits to other users leave the export untouched.
			userManager.PasswordChanged += (e, user) =>
			{
				if (!user.IsEditable)
				{
					exporter.ChangeConf(GetChangedExcelExportConf(exporter.Conf, user.Password));
				}
			}; 
			
			// The delegate is evaluated for each log entry, so entries carry the current user;
			// with nobody logged in the id is 0 with a fixed label.
			var eventDataLogger = new EventLogger(eventDataDb, () =>
			{
				var user = userManager.ActualUser;

				if (!userManager.IsLogged)
				{
					return (0, "Не авторизован");
				}

				return (user.Id, user.Name);
			});
			// Init runs only after the event logger exists, because the user event log wraps it.
			userManager.Init(new UserEventLog(eventDataLogger));
			
			// Регистрация логгеров событий
			var storeEventLog = new StoreEventLog(eventDataDb, usbFacade);
			// Unlike the store log, which writes to the event database and USB directly, these
			// loggers all share eventDataLogger and so its user lookup.
			var mainEventLog = new MainEventLog(eventDataLogger);
			var channelEventLog = new ChannelEventLog(eventDataLogger);
			var deviceEventLog = new DeviceEventLog(eventDataLogger);
			var registratorEventLog = new RegistratorEventLog(eventDataLogger);
			
			// Сервис для реле
			var relayManagmentFacade = new RelayManagmentFacade(relayDb, relayDataDb, channelDb, channelEventLog);
	
			// Для работы с тревогами
			var alarmManager = new AlarmManager(alarmDb, mainEventLog);
			// One trigger factory is shared by the communicator, the channel manager and the
			// management facade.
			var triggerFactory = new TriggerFactory(triggerDb);
		
			// Основные объекты регистратора
			// New modules default to the first USB port and the Modbus TCP port 502.
			var communicator = new Communicator(deviceDb, channelDb, dataDb, relayManagmentFacade, usbSerialFacade, mainEventLog, triggerFactory, alarmManager, usbFacade);
			var deviceManager = new DeviceManager(deviceDb, channelDb, templateManagmentFacade, relayManagmentFacade, deviceEventLog, InterfacePort.USBCOM1, 502);
			// Needs the communicator and device manager built above, so these three lines must
			// stay in this order.
			var channelManager = new ChannelManager(deviceDb, channelDb, dataDb, channelConfDb, communicator, templateManagmentFacade, relayManagmentFacade,
				channelEventLog, alarmManager, triggerFactory, deviceManager);
			// The history manager gets GetChannelNumbers as a method group, so it asks for the
			// current channel numbers each time instead of a fixed list. The object returned by
			// Start() is what gets stored and registered.
			_managmentFacade = new ManagmentFacade(deviceDb, channelDb, channelConfDb, dataDb,
					templateManagmentFacade, relayManagmentFacade, usbFacade, usbSerialFacade, alarmManager, triggerFactory,
					mainEventLog, deviceManager, channelManager,
					new HistoryManager(channelDb, channelConfDb, dataDb, usbFacade, channelManager.GetChannelNumbers), new GraphManager(), communicator)
					.Start();
			
			// The helper turns the channel database into a function the group manager calls to get
			// channels.
			var groupManager = new GroupManager(
				GroupManagerHelper.GetChannelsFunction(channelDb),
				fileService);
	
		var osService = new OsService(Android.App.Application.Context);

		// The build version and version file come from the ActualVersionManager built earlier; the
		// user manager and USB facade are passed in as well.
		var updateManager = new UpdateManager(
			updateInfo.BuildVersion, 
			pathService.UpdateInfoFileName, 
			PathService.UpdatePath, 
			pathService.ServerListPath, 
			updateInfo, userManager, usbFacade);
			
			// Регистрация singleton 
			Mvx.IoCProvider.RegisterSingleton<ISystemSettings>(systemSettings);
			// Each instance below is registered once and shared by every resolver, so view models
			// work on the same objects that were wired together above.
			Mvx.IoCProvider.RegisterSingleton<ISingleModel>(new SingleModel());
		
			Mvx.IoCProvider.RegisterSingleton<ITemplateManagmentFacade>(templateManagmentFacade);
			Mvx.IoCProvider.RegisterSingleton<IRelayManagmentFacade>(relayManagmentFacade);
			
			Mvx.IoCProvider.RegisterSingleton<ISettingsFacade>(settingsFacade);
	
			Mvx.IoCProvider.RegisterSingleton<IUsbFacade>(usbFacade);

			Mvx.IoCProvider.RegisterSingleton<IEventLogFacade>(new EventLogFacade(storeEventLog, eventDataLogger));
			// Aggregates the facades and managers built above into one registered object,
			// including the same _managmentFacade instance that is also registered on its own
			// below.
			Mvx.IoCProvider.RegisterSingleton<IRegistratorManager>(
				new RegistratorManager(
					usbFacade, 
					_managmentFacade,
					dataControlService,
					systemSettings,
					settingsFacade,
					groupManager,
					userManager,
					osService));
			
			Mvx.IoCProvider.RegisterSingleton<IManagmentFacade>(_managmentFacade);
			Mvx.IoCProvider.RegisterSingleton<IGroupManager>(groupManager);
			Mvx.IoCProvider.RegisterSingleton<IUpdateManager>(updateManager);
			Mvx.IoCProvider.RegisterSingleton<IAlarmManager>(alarmManager);
			Mvx.IoCProvider.RegisterSingleton<IUserManager>(userManager);
			Mvx.IoCProvider.RegisterSingleton<IActualVersionManager>(updateInfo);
			
			Mvx.IoCProvider.RegisterSingleton<ISystemLog>(new SystemLog(eventDataLogger));
			Mvx.IoCProvider.RegisterSingleton<IStoreEventLog>(storeEventLog);
			Mvx.IoCProvider.RegisterSingleton<IRegistratorEventLog>(registratorEventLog);
			Mvx.IoCProvider.RegisterSingleton<IMainEventLog>(mainEventLog);
			
			Mvx.IoCProvider.RegisterSingleton<IFileService>(fileService);
			Mvx.IoCProvider.RegisterSingleton<IPathService>(pathService);
			Mvx.IoCProvider.RegisterSingleton<IOsService>(osService);
			Mvx.IoCProvider.RegisterSingleton<ITimeService>(new Droid.Services.TimeService(Android.App.Application.Context));
			Mvx.IoCProvider.RegisterSingleton<INetworkService>(
				new Droid.Services.NetworkService(
					new Jalmenex.Base.Android.Net.NetSettingsManager(Android.App.Application.Context)));
			Mvx.IoCProvider.RegisterSingleton<IUsbFormatService>(new UsbFormatService());
		
			// The update check interval is set before the timer starts, here one hour.
			updateManager.SetTimerInterval(TimeSpan.FromHours(1));
			updateManager.StartTimer();

			// The Modbus polling runs from the start; the screens only stop and restart it.
			_managmentFacade.StartUpdate(settingsFacade);
		}

		protected override void InitializeLastChance()
		{
			// Runs after first-chance setup, so the group manager registered there can be
			// resolved, and the MvvmCross navigation service is available to pair with it.
			base.InitializeLastChance();
			
			var groupManager = Mvx.IoCProvider.Resolve<IGroupManager>();

			Mvx.IoCProvider.RegisterSingleton<ICustomNavigation>(new CustomNavigation(groupManager, Mvx.IoCProvider.Resolve<MvvmCross.Navigation.IMvxNavigationService>()));
		}
	
		private string GetAdminPassword(string factoryNumber)
		{
			return (factoryNumber?.Length >= 5 ? factoryNumber?.Substring(factoryNumber.Length - 5, 5) : null) ??
			       "<DEFAULT_ADMIN_PASSWORD>";
		}
		
		/// <summary>
		/// If no admin is found, the error is reported to App Center Crashes and export continues
		/// with an empty Excel password instead of failing startup.
		/// </summary>
		private SdDataSyncConf GetNewExcelExportConf(IUserManager userManager)
		{
			var admin = userManager.GetAdmin();
			var adminPassword = "";

			if (admin.IsError)
			{
				Crashes.TrackError(new Exception("Admin is not founded: " + admin.Message));
			}
			else
			{
				adminPassword = admin.Data.Password;
			}
			
			return GetNewExcelExportConf(adminPassword);
		}

		/// <summary>
		/// A fresh configuration has no path, no CSV settings and an empty zip password; only the
		/// Excel part carries the given password.
		/// </summary>
		private SdDataSyncConf GetNewExcelExportConf(string password)
		{
			return new SdDataSyncConf(null, FileType.excel, null,
				new ExcelExportConf(password, 3, true, true, true), string.Empty);
		}
		
		/// <summary>
		/// Keeps the old path, file type, CSV settings and zip password (empty if there is no zip
		/// configuration) and replaces only the Excel part with the new password.
		/// </summary>
		private SdDataSyncConf GetChangedExcelExportConf(ISdDataSyncConf oldConf, string password)
		{
			return new SdDataSyncConf(oldConf.Path, oldConf.FileType, oldConf.CsvExportConf,
				new ExcelExportConf(password, 3, true, true, true), oldConf.ZipExportConf?.Password ?? string.Empty);
		}

	private UsbDeviceController InitExporter(RegistratorInfo registratorInfo, UsbFacade usbFacade, 
		ISystemSettings systemSettings, SettingsFacade settingsFacade,
		IConfDbManager confDb, IDataDbManager dataDb,
		IDataConfDbManager channelConfDb, IEventDataDbManager eventDataDbManager, IUserManager userManager)
	{
		// The USB facade fills two constructor parameters; the initial export configuration takes
		// its Excel password from the admin account.
		var controller = new UsbDeviceController(
			usbFacade,
			usbFacade,
			registratorInfo,
			confDb,
			dataDb,
			channelConfDb,
			eventDataDbManager,
			dataConf: GetNewExcelExportConf(userManager));

		// The handler reapplies file type and device name on every settings change; the direct
		// call right after applies the current values once, because the handler does not run on
		// registration.
		// The archiving dialog starts and stops the USB sync itself, so the archiving change has
		// nothing left to do here.
		settingsFacade.InitChange(settings => SetupSettings(settings, registratorInfo, controller), archiving => { });
		SetupSettings(settingsFacade, registratorInfo, controller);

		// Init with the application context comes after the settings are applied and before the
		// controller is handed to the USB facade and its timer is started.
		controller.Init(Android.App.Application.Context);

		usbFacade.Init(controller);
		controller.SetPath(settingsFacade.GetExportPath());
		// 1800 seconds, so a scheduled export runs every 30 minutes once the timer is started.
		controller.SetTimerInterval(TimeSpan.FromSeconds(1800));
		controller.StartTimer();
		
		// Интервал чтения информации с носителя
		controller.SetExtractInterval(TimeSpan.FromMinutes(5));

		return controller;
	}

	private void SetupSettings(SettingsFacade settings, RegistratorInfo registratorInfo, UsbDeviceController controller)
	{
		// Any format other than Csv, including values added later, falls back to Excel + Csv.
		switch (settings.ExportFileFormat)
		{
			case ExportFileFormat.All:
				// Both All and any unmatched value map to excel_csv; only Csv gives a CSV-only
				// export.
				controller.ChangeFileType(FileType.excel_csv);
				break;
			case ExportFileFormat.Csv:
				controller.ChangeFileType(FileType.csv);
				break;
			default:
				controller.ChangeFileType(FileType.excel_csv);
				break;
		}

		// The export controller holds this same RegistratorInfo, so the new name takes effect
		// there without being passed again.
		registratorInfo.DeviceName = settings.DeviceName;
	}
	

		/// <summary>
		/// Registers the object in the MvvmCross IoC container and returns it, so construction and
		/// registration can be written as one expression.
		/// </summary>
		private T RegisterSingleton<T>(T obj) where T : class
		{
			Mvx.IoCProvider.RegisterSingleton(obj);

			return obj;
		}
		
		/// <summary>
		/// Thin wrapper over the MvvmCross IoC container's Resolve.
		/// </summary>
		private T Resolve<T>() where T: class
		{
			return Mvx.IoCProvider.Resolve<T>();
		}
	}
}
