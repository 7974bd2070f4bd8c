/*
 * Wraps a USB device watcher as a shared instance, turns each raw Device it reports into a
 * DeviceEx filled in from a phone catalogue lookup, and re-raises insertion and removal as the
 * USBInset and USBExtract events. Insertion goes through GetDeviceEx. Removal copies the raw
 * fields as they are and queues DoUpLoadInfo on the thread pool before raising USBExtract.
 * DoUpLoadInfo reads and then resets the shared SystemInfo.Status and ConnectSucess values. Window
 * messages reach the watcher only through WndProc, and GetDeviceList and InitDevice query the
 * devices that are connected now.
 */
using System;
using System.Collections.Generic;
using Entity;
using AdbAdapter;
using Common.Log.Logger;
using System.Windows.Forms;
using Entity.ErrorNoteStruct;
using SymeVel.DownLoad;
using System.Threading;
using Common;

namespace SymeVel
{
	/// <summary>
	/// USB设备番茄适配类
	/// </summary>
	public class BLLUSB
	{
		private IUsb usbt;
		private BLLPhone bllphone;
		BLLPhoneDeviceDriver bllDriver;
		/// <summary>
		/// Built eagerly by the static initializer, but the constructor is public, so other
		/// instances can exist, each with its own watcher and event subscriptions.
		/// </summary>
		private static BLLUSB m_usb = new BLLUSB();
		public static BLLUSB Usb
		{
			get
			{
				return m_usb;
			}
		}
		public delegate void DeviceInsetOrExtract(DeviceEx device);
		public event DeviceInsetOrExtract USBInset;
		public event DeviceInsetOrExtract USBExtract;
		public BLLUSB()
		{
			usbt = new Usb();
			bllphone = new BLLPhone();
			bllDriver = new BLLPhoneDeviceDriver();
			usbt.DeviceExtract += new EventHandler<DeviceEventArgs>(usbt_DeviceExtract);
			usbt.DeviceInsert += new EventHandler<DeviceEventArgs>(usbt_DeviceInsert);
		}
		void usbt_DeviceInsert(object sender, DeviceEventArgs e)
		{
			// GetDeviceEx returns null when conversion throws, so USBInset handlers can receive
			// null.
			DeviceEx device = GetDeviceEx(e.NewDevice);
			if (USBInset != null)
			{
				USBInset(device);
			}
		}
		public void UpLoadOnKonwPhone(DeviceEx devices)
		{
			DelegateUploadPhoneDetail delHandle = new DelegateUploadPhoneDetail(UploadPhoneDetail);
			// BeginInvoke runs the upload on another thread, and the caller does not wait for it.
			delHandle.BeginInvoke(devices.Vid, devices.Pid,
				devices.Manufacturer,
				devices.Product,
				null,
				null);
		}
		delegate void DelegateUploadPhoneDetail(string vid, string pid, string Manufacturer,
			string Product);

		private void UploadPhoneDetail(string vid, string pid,string Manufacturer,
			string Product)
		{
			bllphone.UploadPhoneDetail( vid, pid, Manufacturer,
			 Product);
		}
		void usbt_DeviceExtract(object sender, DeviceEventArgs e)
		{
			// Removal skips the catalogue lookup: PhoneID and DeviceDriverID stay unset, and
			// IsValid is forced to true whatever the device matched.
			DeviceEx device = new DeviceEx();
			device.IsValid = true;
			device.Brand = e.NewDevice.Brand;
			device.Manufacturer = e.NewDevice.Manufacturer;
			device.PhoneUA = e.NewDevice.PhoneUA;
			device.Pid = e.NewDevice.Pid;
			device.Vid = e.NewDevice.Vid;
			device.Product = e.NewDevice.Product;
			device.SerialNumber = e.NewDevice.SerialNumber;
			device.Available = e.NewDevice.Available;
			//有手机设备移除，上传失败手机的信息
			ThreadPool.QueueUserWorkItem(DoUpLoadInfo,device);

			// The upload was queued first, so it may run at the same time as these handlers.
			if (USBExtract != null)
			{
				USBExtract(device);
			}

		}
		public void InitDevice()
		{
			usbt.GetConnectedDevices(true);
		}
        /// <summary>
        /// 有手机设备移除，上传失败手机的信息
        /// </summary>
        /// <param name="obj"></param>
        public void DoUpLoadInfo(object obj)
        {
            #region 有手机设备移除，上传失败手机的信息
            DeviceEx device = obj as DeviceEx;
            if (device != null)
            {
                // Uploads only when Status is not 1 and no connection succeeded; the reset value
                // -1 is sent as 4. For example, Status 2 uploads 2, Status -1 uploads 4, and
                // Status 1 uploads nothing.
                if ((SystemInfo.Status != 1) && (!SystemInfo.ConnectSucess))
                {
                    if (SystemInfo.Status != -1)
                    {
                        MsgUpLoad.UploadPhoneDetailOfAdaptedPhone(SystemInfo.GetUserId(), device.Vid, device.Pid, device.Manufacturer,
                          device.Product, SystemInfo.Status);
                    }
                    else
                    {
                        MsgUpLoad.UploadPhoneDetailOfAdaptedPhone(SystemInfo.GetUserId(), device.Vid, device.Pid, device.Manufacturer,
                          device.Product, 4);
                    }
                }

                // The reset runs whether or not an upload happened, so the next device starts from
                // -1 and false.
                SystemInfo.ConnectSucess = false;
                SystemInfo.Status = -1;

            }
            #endregion

        }
		public List<DeviceEx> GetDeviceList(bool ReFlash)
		{
			try
			{
				Device[] clist = usbt.GetConnectedDevices(ReFlash);
				// Returns null rather than an empty list, both here and on an exception, so
				// callers must check for null.
				if (clist == null || clist.Length <= 0)
				{
					return null;
				}
				List<DeviceEx> curlist = new List<DeviceEx>();
				foreach (Device device1 in clist)
				{
					DeviceEx device = GetDeviceEx(device1);
					// Devices whose conversion failed or that report no serial number are dropped.
					if (device != null && !string.IsNullOrEmpty(device.SerialNumber))
					{
						curlist.Add(device);
					}
				}
				return curlist;
			}
			catch (Exception ex)
			{
				LogManager.WriteLog(LogFile.CalroBexProgram, ErrorSource.SymeVel, "SymeVel+BLLUSB.cs", ex.Message);
				return null;
			}
		}
		private DeviceEx GetDeviceEx(Device device)
		{
			try
			{
				string manufacture = device.Manufacturer;
				try
				{
					if (!string.IsNullOrEmpty(manufacture))
					{//三星原型机型 适配到三星手机问题
						// Keeps the text before the first comma, then before the first space. For
						// example, "Abc Def,Ghi" gives "Abc Def", then "Abc".
						manufacture = manufacture.Split(',')[0];
                        manufacture = manufacture.Split(' ')[0];
					}
				}
				catch
				{
				}
				DeviceEx curDevice = new DeviceEx();

				// First matches the catalogue by both Vid and Pid; if nothing matches, it falls
				// back to a lookup by vendor only.
				Phone phone = bllphone.ExistPhone(device.Vid, device.Pid);
				if (phone == null)
				{
					#region 没有匹配的手机
					Phone curPhone = bllphone.GetDevicesIsEncourage(device.Vid);
					if (curPhone != null)
					{
						curDevice.Product = device.Product;                       
						curDevice.Brand = curPhone.Brand;
						// In this branch the trimmed manufacturer is used even when empty, while
						// the other two branches fall back to another value.
						curDevice.Manufacturer = manufacture;
						curDevice.PhoneUA = curPhone.PhoneUA;
						curDevice.Pid = device.Pid;
						curDevice.Vid = device.Vid;
						curDevice.SerialNumber = device.SerialNumber;
						curDevice.Available = device.Available;
						curDevice.IsValid = true;
					}
					else
					{
						// Unknown vendor: the raw device data is kept and the device is marked not
						// valid.
						curDevice.Product = device.Product;
						curDevice.Brand = device.Brand;
						curDevice.Manufacturer = string.IsNullOrEmpty(manufacture) ? device.Manufacturer : manufacture;
						curDevice.PhoneUA = device.PhoneUA;
						curDevice.Pid = device.Pid;
						curDevice.Vid = device.Vid;
						curDevice.SerialNumber = device.SerialNumber;
						curDevice.Available = device.Available;
						curDevice.IsValid = false;
					    
					}
					#endregion
				}
				else
				{
					#region 有匹配的手机
					curDevice.Product = device.Product;//通知需要设备的产品名
					curDevice.PhoneID = phone.PhoneID;
					curDevice.DeviceDriverID = phone.PhoneDeviceDriverID;
					curDevice.Brand = phone.Brand;
					curDevice.Manufacturer = string.IsNullOrEmpty(manufacture) ? phone.Manufacturer : manufacture;//三星USB设备名Manufacturer为空
					curDevice.PhoneUA = phone.PhoneUA;
					// In a full match, Pid and Vid come from the catalogue record rather than the
					// reported device.
					curDevice.Pid = phone.ProductID;
					curDevice.Vid = phone.VendorID;
					curDevice.SerialNumber = device.SerialNumber;
					curDevice.Available = device.Available;
					curDevice.IsValid = true;
					#endregion
				}

				return curDevice;
			}
			catch (Exception ex)
			{
				LogManager.WriteLog(LogFile.CalroBexProgram, ErrorSource.SymeVel, "SymeVel+BLLUSB.cs",
					"Vid:" + device.Vid + "Pid:" + device.Pid + "PhoneUA" + device.PhoneUA + ";" + ex.Message);
				return null;
			}
		}
		public PhoneDeviceDriver GetPhoneDeviceDriver(string driverId)
		{
			return bllDriver.GetPhoneDeviceDriver(driverId);
		}
		/// <summary>
		/// 对USB设备 增加、减少消息对象进行处理
		/// </summary>
		/// <param name="m"></param>
		public void WndProc(ref Message m)
		{
			// Passes every message on; the watcher decides which ones mean an insertion or a
			// removal.
			usbt.WndProc(m);

		}

	}
}
