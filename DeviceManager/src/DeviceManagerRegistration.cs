/*
 * Registers a search manager for every device builder, each as its IDeviceSearchManager<T> (the
 * COM ones also as IComDeviceSearchManager<T>) and as IInitializable. The builders take the
 * devices, receiver, event manager, settings and database registered by the program; the CVD
 * dispenser's builder is the dummy one unless the settings name a CVD dispenser.
 */
using System;
using BarcodeReader;
using DeviceManager.Builders;
using DeviceManager.SearchManagers;
using Interfaces;
using Interfaces.DB;
using Interfaces.Device;
using Interfaces.Device.Builders;
using Interfaces.Device.CoinAcceptor;
using Interfaces.Device.Dispenser.Cell;
using Interfaces.Device.Dispenser.CVD;
using Interfaces.Device.Dispenser.Syncotek;
using Interfaces.Device.Readers.ETicket;
using Interfaces.Device.Readers.Nfc;
using Interfaces.PaymentReceiver;
using Interfaces.PosTerminal;
using SettingsConfig;
using Utilities;

namespace DeviceManager
{
	/// <summary>
	/// Each device type gets one search manager, and nothing is built here: every registration is a
	/// shared factory that runs on its first Resolve.
	/// </summary>
	public static class DeviceManagerRegistration
	{
		public static void Register()
		{
			// Each builder lambda runs inside the manager's factory, so its Get calls see the
			// devices and settings registered when the manager is first resolved, not when
			// Register runs. Before those registrations exist, Get gives null.
			RegisterCom(() => new CoinAcceptorBuilder(Get<ICoinAcceptor>(), Get<IPaymentsReceiver>(), Get<IDBEventManager>(), Get<SettingsManager>()));
			RegisterCom(() => new PosBuilder(Get<IPosTerminal>(), Get<IPaymentsReceiver>(), Get<IDBEventManager>(), Get<SettingsManager>(), Get<IDBKioskDeviceManager>()));
			// The settings are read at that first resolve, and any dispenser type other than
			// DeviceType.CVD's name gives the dummy builder. The cast lets both branches share one
			// type.
			RegisterCom(() => Get<SettingsManager>().Settings.DeviceSettings.DispenserType == DeviceType.CVD.ToString()
				? new CVDDispenserBuilder(Get<ICVDDispenser>(), Get<SettingsManager>())
				: (IComPortDeviceBuilder<ICVDDispenser>)new DummyDispenserBuilder());
			RegisterCom(() => new CellDispenserBuilder(Get<ICellDispenser>(), Get<SettingsManager>()));
			RegisterCom(() => new MindeoBarcodeReaderBuilder(Get<IMindeoBarcodeReader>(), Get<SettingsManager>()));
			// Resolves the Mindeo manager registered just above, which is the same shared object
			// that its IInitializable registration gives.
			RegisterCom(() => new SyncotekDispenserBuilder(Get<ISyncotekDispenser>(), Get<IDeviceSearchManager<IMindeoBarcodeReader>>(), Get<SettingsManager>()));
			RegisterAutoSearch(() => new NfcReaderBuilder(Get<INfcReader>(), Get<SettingsManager>()));
			RegisterAutoSearch(() => new ETicketCardReaderBuilder(Get<IETicketCardReader>(), Get<SettingsManager>(), Get<IDBKioskData>()));
		}

		private static T Get<T>() => DependencyManager.Resolve<T>();

		/// <summary>
		/// The concrete manager is registered once and the three interfaces resolve it, so all four
		/// give one object per T. Register's six calls here and two to RegisterAutoSearch add eight
		/// IInitializable registrations.
		/// </summary>
		private static void RegisterCom<T>(Func<IComPortDeviceBuilder<T>> builder) where T : IDevice
		{
			DependencyManager.Register(() => new ComDeviceSearchManager<T>(builder(), Get<IDBSettingsConfig>(), Get<IDBEventManager>(), Get<IDBKioskDeviceManager>()));
			DependencyManager.Register<IComDeviceSearchManager<T>>(Get<ComDeviceSearchManager<T>>);
			DependencyManager.Register<IDeviceSearchManager<T>>(Get<ComDeviceSearchManager<T>>);
			DependencyManager.Register<IInitializable>(Get<ComDeviceSearchManager<T>>);
		}

		/// <summary>
		/// Works like RegisterCom, but takes no IDBSettingsConfig and registers no
		/// IComDeviceSearchManager&lt;T&gt;.
		/// </summary>
		private static void RegisterAutoSearch<T>(Func<IAutoSearchDeviceBuilder<T>> builder) where T : IDevice
		{
			DependencyManager.Register(() => new AutoSearchDeviceManager<T>(builder(), Get<IDBEventManager>(), Get<IDBKioskDeviceManager>()));
			DependencyManager.Register<IDeviceSearchManager<T>>(Get<AutoSearchDeviceManager<T>>);
			DependencyManager.Register<IInitializable>(Get<AutoSearchDeviceManager<T>>);
		}
	}
}
