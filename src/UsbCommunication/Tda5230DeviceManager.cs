/*
 * Keeps one process-wide list of board wrappers for the FT2232 USB adapters whose description
 * matches, and raises Connected and Disconnected events as boards are added or closed. Setting
 * Enabled fills the list from a fresh enumeration, and clearing it closes every board.
 * Device-change notices arrive through a message filter bound to a window handle, supplied through
 * WindowHandle or made by CreateMessageLoop on a background thread. While filtering is on, each
 * notice runs RefreshDeviceList, which reconciles the list with the adapters present. The list and
 * every board change go through lockObj, and the events fire while it is held.
 */
#region

using System;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;

#endregion

namespace Pma5110Keyfob.UsbCommunication
{
	#region Tda5230DeviceManager class

	public sealed class Tda5230DeviceManager : IDisposable
	{
		/// <summary>
		/// Created eagerly with the type; the constructor is private, so Instance is the only way
		/// in.
		/// </summary>
		private static readonly Tda5230DeviceManager instance = new Tda5230DeviceManager();
		private readonly object lockObj = new object();
		private IList connectedBoards;
		private bool isMessageFilteringEnabled;
		private IntPtr windowHandle;
		private Form messageFilterForm;
		private MessageFilter messageFilter;
		private bool enabled;
		private bool disposed;

		#region Constructors and Finalizers

		private Tda5230DeviceManager()
		{
			connectedBoards = new ArrayList();
			windowHandle = IntPtr.Zero;
			messageFilter = new MessageFilter();
			messageFilter.DevicesChanged += DeviceConfigurationChanged;
		}

		#endregion // Constructors


		#region Public methods

		/// <summary>
		/// Returns a copy, so callers may iterate it while refreshes change the live list; it is
		/// empty while disabled.
		/// </summary>
		public Tda5230Device[] GetConnectedTda5230Devices()
		{
			CheckDisposed();
			lock (lockObj)
			{
				Tda5230Device[] list = new Tda5230Device[connectedBoards.Count];
				connectedBoards.CopyTo(list, 0);
				return list;
			}
		}

		#endregion //Public methods

		#region Properties

		public static Tda5230DeviceManager Instance
		{
			get
			{
				return instance;
			}
		}

		public Version ServerVersion
		{
			get
			{
				Assembly assembly = Assembly.GetAssembly(typeof (Tda5230DeviceManager));
				return assembly.GetName().Version;
			}
		}

		public Version FtdiLibraryVersion
		{
			get
			{
				FTD2XXNative.FT_STATUS ftStatus;
				uint version;
				ftStatus = FTD2XXNative.FT_GetLibraryVersion(out version);
				if (ftStatus != FTD2XXNative.FT_STATUS.FT_OK)
				{
					return new Version();
				}
				else
				{
					// Bits 16 to 23, 8 to 15 and 0 to 7 become the three parts: 0x00020812 gives
					// 2.8.18. A failed call yields 0.0.
					return new Version((int)((version >> 16) & 0xFF),
						(int)((version >> 8) & 0xFF), (int)(version & 0xFF));
				}
			}
		}

		public Version FtdiDriverVersion
		{
			get
			{
				FTD2XXNative.FT_STATUS ftStatus;
				uint version;
				IntPtr ftHandle = IntPtr.Zero;
				lock (lockObj)
				{
					// The driver version is read through the first open port found, port A before
					// port B on each board; with none open the result is 0.0.
					foreach (Tda5230Device masterBoard in connectedBoards)
					{
						if (masterBoard.IsPortAOpen)
						{
							ftHandle = masterBoard.HandlePortA;
							break;
						}
						if (masterBoard.IsPortBOpen)
						{
							ftHandle = masterBoard.HandlePortB;
							break;
						}
					}
					// The call stays under the lock, so a refresh cannot close the board first.
					if (ftHandle == IntPtr.Zero)
					{
						return new Version();
					}
					ftStatus = FTD2XXNative.FT_GetDriverVersion(ftHandle, out version);
				}
				if (ftStatus != FTD2XXNative.FT_STATUS.FT_OK)
				{
					return new Version();
				}
				else
				{
					return new Version((int)((version >> 16) & 0xFF),
						(int)((version >> 8) & 0xFF), (int)(version & 0xFF));
				}
			}
		}

		public bool Enabled
		{
			get
			{
				return enabled;
			}
			set
			{
				CheckDisposed();
				// Only a change acts: turning on builds the list from scratch, and turning off
				// closes every board with a Disconnected event each; repeating the current value
				// does nothing.
				if (!enabled && value == true)
				{
					enabled = true;
					RecreateDeviceList();
				}
				else if (enabled && value == false)
				{
					enabled = false;
					CloseTda5230Devices();
				}
			}
		}

		public IntPtr WindowHandle
		{
			get
			{
				return windowHandle;
			}
			set
			{
				CheckDisposed();
				// With filtering on, the filter moves from the old handle to the new one; with it
				// off, the handle is only stored, and IsMessageFilteringEnabled attaches it later.
				if (isMessageFilteringEnabled)
				{
					if (messageFilter.Handle != IntPtr.Zero)
						messageFilter.ReleaseHandle();
					if (value != IntPtr.Zero)
						messageFilter.AssignHandle(value);
				}
				windowHandle = value;
			}
		}

		public bool IsMessageFilteringEnabled
		{
			get
			{
				return isMessageFilteringEnabled;
			}
			set
			{
				CheckDisposed();
				if (!isMessageFilteringEnabled && value != false)
				{
					if (windowHandle != IntPtr.Zero)
						messageFilter.AssignHandle(windowHandle);
				}
				else if (isMessageFilteringEnabled && value == false)
				{
					if (messageFilter.Handle != IntPtr.Zero)
						messageFilter.ReleaseHandle();
				}
				isMessageFilteringEnabled = value;
			}
		}

		public bool IsMessageLoopRunning
		{
			get
			{
				// The form is assigned on the loop thread, so right after CreateMessageLoop
				// returns this can still read false until that thread has started.
				return (messageFilterForm != null);
			}
		}

		public void CreateMessageLoop()
		{
			CheckDisposed();
			if (IsMessageLoopRunning)
				throw new InvalidOperationException("There is already a message loop running.");

			// Thread is started as background thread!
			Thread messageLoop = new Thread(MessageFilterThreadProc) { IsBackground = true };
			messageLoop.Start();
		}

		private void MessageFilterThreadProc()
		{
			// The form and its handle belong to this thread, so the filter's messages are pumped
			// here; Application.Run with no form loops until ExitThread, then the using disposes
			// the form.
			messageFilterForm = new Form();
			using (Form f = messageFilterForm)
			{
				WindowHandle = f.Handle;
				Application.Run();
			}
		}

		public void CloseMessageLoop()
		{
			CheckDisposed();
			if (!IsMessageLoopRunning)
				throw new InvalidOperationException("There is no message loop running.");

			// Filtering is switched off first so the filter lets go of the handle before its
			// window goes away.
			IsMessageFilteringEnabled = false;
			// Invoke runs the shutdown on the loop thread and waits for it, because ExitThread
			// only ends the message loop of the thread that calls it.
			messageFilterForm.Invoke(new MethodInvoker(ShutdownMessageFilterThread));
			messageFilterForm = null;
			WindowHandle = IntPtr.Zero;
		}

		private void ShutdownMessageFilterThread()
		{
			Application.ExitThread();
		}

		private void DeviceConfigurationChanged(object sender, EventArgs args)
		{
			if (IsMessageFilteringEnabled)
				RefreshDeviceList();
		}

		public void RefreshDeviceList()
		{
			CheckDisposed();
			if (!enabled) return;
			lock (lockObj)
			{
				Ft2232Device[] devices = Ft2232DeviceEnumerator.GetConnectedDevices();
				// Walked backwards so removing entry i leaves the unvisited lower indexes in
				// place; boards whose adapter is gone are closed, then matching adapters not yet
				// listed are added.
				for (int i = connectedBoards.Count - 1; i >= 0; i--)
				{
					Tda5230Device masterBoard = (Tda5230Device) connectedBoards[i];
					if (!Contains(masterBoard, devices))
						CloseTda5230Device(masterBoard, true);
				}
				foreach (Ft2232Device device in devices)
				{
					if (IsTda5230Device(device) && !Contains(device, connectedBoards))
						CreateTda5230Device(device);
				}
			}
		}

		public void RecreateDeviceList()
		{
			CheckDisposed();
			if (!enabled) return;
			lock (lockObj)
			{
				// Every board is closed and reopened, so unchanged boards also raise Disconnected
				// and then Connected.
				CloseTda5230Devices();
				Ft2232Device[] devices = Ft2232DeviceEnumerator.GetConnectedDevices();
				foreach (Ft2232Device device in devices)
				{
					if (IsTda5230Device(device))
						CreateTda5230Device(device);
				}
			}
		}

		private static bool IsTda5230Device(Ft2232Device device)
		{
			// Boards are recognised only by the adapter's description, compared case-insensitively
			// against these two names.
			return String.Equals(device.Description, "TDA5230 USB Module", StringComparison.InvariantCultureIgnoreCase) ||
				String.Equals(device.Description, "DAS JTAG over USB Uwlink", StringComparison.InvariantCultureIgnoreCase);
		}

		private void CloseTda5230Devices()
		{
			lock (lockObj)
			{
				foreach (Tda5230Device masterBoard in connectedBoards)
					CloseTda5230Device(masterBoard, false);
				// Cleared after the loop because removing while enumerating the ArrayList would
				// throw; that is why remove is false here.
				connectedBoards.Clear();
			}
		}

		private void CloseTda5230Device(Tda5230Device masterBoard, bool remove)
		{
			((IDisposable)masterBoard).Dispose();
			if (remove)
				connectedBoards.Remove(masterBoard);
			// The board is disposed before handlers hear of it, and they run on the calling thread
			// with lockObj held.
			OnTda5230DeviceDisconnected(this, new Tda5230DeviceChangedEventArgs(masterBoard));
		}

		private void CreateTda5230Device(Ft2232Device device)
		{
			Tda5230Device masterBoard = new Tda5230Device(device);
			connectedBoards.Add(masterBoard);
			OnTda5230DeviceConnected(this, new Tda5230DeviceChangedEventArgs(masterBoard));
		}

		#endregion // Properties

		#region Events

		#region Synchronized event Tda5230DeviceConnected

		private Tda5230DeviceChangedHandler Tda5230DeviceConnectedEvent;

		public event Tda5230DeviceChangedHandler Tda5230DeviceConnected
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				Tda5230DeviceConnectedEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				Tda5230DeviceConnectedEvent -= value;
			}
		}

		private void OnTda5230DeviceConnected(Object sender, Tda5230DeviceChangedEventArgs args)
		{
			// Copied to a local so an unsubscribe between the check and the call cannot leave it
			// null.
			Tda5230DeviceChangedHandler handler = Tda5230DeviceConnectedEvent;
			if (handler != null)
				handler(sender, args);
		}

		#endregion //Synchronized event Tda5230DeviceConnected

		#region Synchronized event Tda5230DeviceDisconnected

		private Tda5230DeviceChangedHandler Tda5230DeviceDisconnectedEvent;

		public event Tda5230DeviceChangedHandler Tda5230DeviceDisconnected
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				Tda5230DeviceDisconnectedEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				Tda5230DeviceDisconnectedEvent -= value;
			}
		}

		private void OnTda5230DeviceDisconnected(Object sender, Tda5230DeviceChangedEventArgs args)
		{
			Tda5230DeviceChangedHandler handler = Tda5230DeviceDisconnectedEvent;
			if (handler != null)
				handler(sender, args);
		}

		#endregion //Synchronized event Tda5230DeviceDisconnected

		#endregion //Events

		#region Dispose pattern

		public bool Disposed
		{
			get
			{
				return disposed;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(Boolean disposing)
		{
			if (!disposed)
			{
				// Teardown runs through the public setters, which call CheckDisposed, so disposed
				// is set only at the end; the finalizer path runs the same steps.
				IsMessageFilteringEnabled = false;
				WindowHandle = IntPtr.Zero;
				if (IsMessageLoopRunning)
					CloseMessageLoop();
				CloseTda5230Devices();
				disposed = true;
			}
		}

		~Tda5230DeviceManager()
		{
			Dispose(false);
		}

		private void CheckDisposed()
		{
			if (disposed)
			{
				throw new ObjectDisposedException("Tda5230DeviceManager");
			}
		}

		#endregion


		#region Static methods

		private static bool Contains(Ft2232Device device, ICollection list)
		{
			// Serial numbers are compared ordinally and case-sensitively. Adapters without one all
			// have an empty serial number, so those are told apart by port A's location.
			foreach (Tda5230Device masterBoard in list)
				if (String.Equals(device.SerialNumber, masterBoard.SerialNumber)
					&& (device.SerialNumber.Length > 0 || device.LocationIdPortA == masterBoard.LocationIdPortA))
					return true;
			return false;
		}

		private static bool Contains(Tda5230Device masterBoard, ICollection list)
		{
			// The reverse check, used to find listed boards whose adapter is no longer enumerated,
			// follows the same matching rule as above.
			foreach (Ft2232Device device in list)
				if (String.Equals(masterBoard.SerialNumber, device.SerialNumber)
					&& (device.SerialNumber.Length > 0 || device.LocationIdPortA == masterBoard.LocationIdPortA))
					return true;
			return false;
		}

		#endregion // Static methods
	}

	#endregion // Tda5230DeviceManager class
}
