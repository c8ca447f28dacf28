/*
 * Radio and display toggles for the quick-access window, each run as an async handler that moves
 * blocking work onto Task.Run so the window stays responsive. NotifyRun starts a helper
 * executable, turns its exit code into a value compared with the current DPI, and decides from the
 * screen resolution and UI culture whether to return true. The Wi-Fi, Bluetooth, 3G, GPS and NFC
 * handlers share one pattern. Each hides the radio's error area, starts its loading indicator,
 * sends a SET command with the radio's checked state over a named pipe, shows an error when the
 * reply's Command is 0, and stops loading in finally. The airplane-mode handler instead calls a
 * native setter, waits, and then reads the Bluetooth state back over the same pipe.
 */
using System;
using System.Windows;
using System.Globalization;
using System.Threading.Tasks;
using System.Threading;
using System.Windows.Threading;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Management;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using System.Windows.Input.StylusPlugIns;
using Library;


namespace QuickAccess
{
	public partial class MainWindow : WindowProc
	{
		//------------------------------------------------------------------------------------------------------
		#region Notify
		//-----------------------------------------------------------------------------------------------------
		private async Task<bool> NotifyRun()
		{
            // Stays 0 when the helper gives no usable value, which makes the method return false.
            var ret = 0;
			//-------------------------------
			try
			{
				ret = await Task.Run(() =>
				{
					// The helper runs on a thread-pool thread and is waited on until it exits, so
					// the UI thread is not blocked; its path is the application's base directory
					// plus the executable name.
					using var QAToasts = System.Diagnostics.Process.Start(AppDomain.CurrentDomain.BaseDirectory + "\\QAToasts.exe", "-getr");
					QAToasts.WaitForExit();
					// A zero or negative exit code yields 0. Otherwise 1024 is subtracted, so an
					// exit code of 1120 gives 96, while an exit code of exactly 1024 also gives 0
					// and so false.
					if (QAToasts.ExitCode <= 0)
					{
						return 0;
					}
					return QAToasts.ExitCode - 1024;
				});
				// Any nonzero result continues past here, including the negative values produced
				// by exit codes 1 to 1023.
				if (ret == 0)
				{
					return false;
				}
				// The DPI radio is checked only when the helper's value equals the current
				// horizontal DPI, e.g. 96 against a GetDpiX of 96.
				radiobutton_DPI.IsChecked = ret == NativeMethods.GetDpiX;
				//--------------DPI and Screen Info Recommend--------------
				var Manufacturer_Name = CSMethods.RegistryGetStringLM("SOFTWARE\\OEM\\Quick Access", "Manufacturer_Name");
				// The info text is set only when the registry value exists. The Default text is
				// used when the DPI radio is checked and the Recommend text otherwise, with
				// [Brand] replaced by the registry value.
				if (Manufacturer_Name != null)
				{
					textblock_DPI_info.Text = radiobutton_DPI.IsChecked ? TryFindResource("MUI_DPI_Info_Default").ToString().Replace("[Brand]", Manufacturer_Name) : TryFindResource("MUI_DPI_Info_Recommend").ToString().Replace("[Brand]", Manufacturer_Name);
				}
				//----------------------
				var lpDevMode = new DEVMODE();
				// A null device name with mode -1 asks for the current display settings, which
				// fills in the pixel width and height read below.
				NativeMethods.EnumDisplaySettings(null, -1, ref lpDevMode);
				var screenWidth = lpDevMode.dmPelsWidth;
				var screenHeight = lpDevMode.dmPelsHeight;
				// Interlocked.Exchange works here as a swap: screenWidth takes the old height and
				// the returned old width goes to screenHeight. A portrait 1080x1920 therefore
				// becomes 1920x1080, so the checks below only need landscape pairs.
				if (screenWidth < screenHeight)
				{
					screenHeight = Interlocked.Exchange(ref screenWidth, screenHeight);
				}
				// 1920x1080 and 2560x1440 return true, and 1366x768 and 1280x800 return true
				// unless the culture test excludes them. Every other resolution falls through to
				// false.
				if ((screenWidth == 1920 && screenHeight == 1080) || (screenWidth == 2560 && screenHeight == 1440))
				{
					return true;
				}
				else if ((screenWidth == 1366 && screenHeight == 768) || (screenWidth == 1280 && screenHeight == 800))
				{
					// The parent culture is compared in lowercase, so ja-JP is tested as ja; with
					// a ja-JP UI culture on a 1366x768 screen the method returns false.
					var cultureName = CultureInfo.CurrentUICulture.Parent.Name.ToLower();
					if (cultureName != "ja" && cultureName != "zh-cht" && cultureName != "zh-chs" && cultureName != "ko")
					{
						return true;
					}
				}
			}
			catch { }
			// Reached for unlisted resolutions, excluded cultures and any exception swallowed by
			// the empty catch, such as a failed process start or a resource lookup that returns
			// null.
			return false;
		}
		//------------------------------------------------------------------------------------------------------
		#endregion
		//-----------------------------------------------------------------------------------------------------
		//------------------------------------------------------------------------------------------------------
		#region Airplan Mode
		//-----------------------------------------------------------------------------------------------------
		//-------------------------------
		private async void AirplanControl()
		{
			try
			{
				// Collapsing the error border to height 0 hides a message left from an earlier
				// attempt.
				border_AirplanMode_ErrorInfo.Height = 0;
				textblock_AirplanMode_ErrorInfo.Text = "";
				// The Wi-Fi, Bluetooth, 3G and network-sharing radios stay disabled until finally,
				// so they cannot be toggled while airplane mode changes; GPS and NFC are left
				// enabled.
				radiobutton_WiFi.IsEnabled = false;
				radiobutton_BT.IsEnabled = false;
				radiobutton_3G.IsEnabled = false;
				radiobutton_NetworkSharing.IsEnabled = false;
				//------------------------------------
				StartLoading(radiobutton_AirplanMode, loading_AirplanMode);
				// The native call and the six-second sleep run on a worker thread, so the loading
				// indicator stays up for at least that long without freezing the window.
				var ret = await Task.Run(() =>
				{
					var ret2 = NativeMethods.SetAirplaneMode();
					Thread.Sleep(6000);
					return ret2;
				});
				//----------------------------
				var infodata = new NAMEDPIPE_COMMAND();
				//----------------------------
				infodata.Command = Convert.ToInt32(SERVICE_COMMAND.CMD_BT_GET);
				// After the wait, a CMD_BT_GET command goes over the pipe. The lambda returns
				// infodata so that the reply written through the ref argument becomes the awaited
				// result.
				infodata = await Task.Run< NAMEDPIPE_COMMAND>(() =>
				{
					CSMethods.SendNamedPipeCommand(ref infodata, NAMEDPIPE_RMSERVICE_CCOMMAND);
					return infodata;
				});
				// A reply State of 0 marks the Bluetooth radio as checked; any other value
				// unchecks it.
				radiobutton_BT.IsChecked = infodata.State == 0;
			} catch (Exception ex)
			{
				Log.LogWrite(log, LogType.Error, MethodBase.GetCurrentMethod().Name, "An error occurred: " + ex.Message);
			} finally
			{
				//-------------------------------
				// The loading stops and the radios are re-enabled after an exception too.
				StopLoading(radiobutton_AirplanMode, loading_AirplanMode);
				radiobutton_WiFi.IsEnabled = true;
				radiobutton_BT.IsEnabled = true;
				radiobutton_3G.IsEnabled = true;
				radiobutton_NetworkSharing.IsEnabled = true;
			}
		}
		//------------------------------------------------------------------------------------------------------
		#endregion
		//-----------------------------------------------------------------------------------------------------
		//------------------------------------------------------------------------------------------------------
		#region WiFi
		//-----------------------------------------------------------------------------------------------------
		//-------------------------------
		private async void WifiControl(object sender)
		{
			try
			{
				// Clear any earlier error first, so only the result of this toggle is shown.
				border_WiFi_ErrorInfo.Height = 0;
				textblock_WiFi_ErrorInfo.Text = "";
				//----------------------------
				radiobutton_AirplanMode.IsEnabled = false;
				radiobutton_NetworkSharing.IsEnabled = false;
				//----------------------------
				StartLoading(radiobutton_WiFi, loading_WiFi);
				var infodata = new NAMEDPIPE_COMMAND();
				infodata.Command = Convert.ToInt32(SERVICE_COMMAND.CMD_WIFI_SET);
				// The radio's new checked state is sent as 1 for on and 0 for off.
				infodata.State = (sender as RadioButton).IsChecked ? 1 : 0;
				// The pipe call blocks, so it runs on the thread pool; the reply replaces infodata
				// and its Command field is tested below.
				infodata = await Task.Run<NAMEDPIPE_COMMAND>(() =>
				{
					CSMethods.SendNamedPipeCommand(ref infodata, NAMEDPIPE_RMSERVICE_CCOMMAND);
					return infodata;
				});
				//-------------------------------
				if (infodata.Command == 0) {
					// A Command of 0 in the reply counts as failure and shows the
					// MUI_RadioControlError text under the Wi-Fi radio.
					ShowErrorInfo(border_WiFi_ErrorInfo, textblock_WiFi_ErrorInfo, (Application.Current.Resources["MUI_RadioControlError"]).ToString());
				}
			} catch (Exception ex)
			{
				// Exceptions are logged with this method's name and not rethrown. Examples include
				// the one raised when the sender is not a RadioButton and the as cast gives null.
				// An exception left to escape an async void method would reach the dispatcher
				// unhandled.
				Log.LogWrite(log, LogType.Error, MethodBase.GetCurrentMethod().Name, "An error occurred: " + ex.Message);
			} finally
			{
				//-------------------------------
				StopLoading(radiobutton_WiFi, loading_WiFi);
				radiobutton_AirplanMode.IsEnabled = true;
				radiobutton_NetworkSharing.IsEnabled = true;
			}
		}
		//------------------------------------------------------------------------------------------------------
		#endregion
		//-----------------------------------------------------------------------------------------------------
		//------------------------------------------------------------------------------------------------------
		#region Bluetooth
		//-----------------------------------------------------------------------------------------------------
		//-------------------------------
		private async void BTControl(object sender)
		{
			try
			{
				// Same sequence as the Wi-Fi handler, using the Bluetooth error area, loading
				// indicator and CMD_BT_SET command.
				border_BT_ErrorInfo.Height = 0;
				textblock_BT_ErrorInfo.Text = "";
				//----------------------------
				radiobutton_AirplanMode.IsEnabled = false;
				radiobutton_NetworkSharing.IsEnabled = false;
				//-----------------------------
				StartLoading(radiobutton_BT, loading_BT);
				var infodata = new NAMEDPIPE_COMMAND();
				infodata.Command = Convert.ToInt32(SERVICE_COMMAND.CMD_BT_SET);
				infodata.State = (sender as RadioButton).IsChecked ? 1 : 0;
				infodata = await Task.Run<NAMEDPIPE_COMMAND>(() =>
				{
					CSMethods.SendNamedPipeCommand(ref infodata, NAMEDPIPE_RMSERVICE_CCOMMAND);
					return infodata;
				});
				//-------------------------------
				if (infodata.Command == 0)
				{
					// Shown only when the reply's Command is 0; a successful reply leaves the
					// error area hidden.
					ShowErrorInfo(border_BT_ErrorInfo, textblock_BT_ErrorInfo, (Application.Current.Resources["MUI_RadioControlError"]).ToString());
				}
			} catch (Exception ex)
			{
				Log.LogWrite(log, LogType.Error, MethodBase.GetCurrentMethod().Name, "An error occurred: " + ex.Message);
			} finally
			{
				//--------------------------
				StopLoading(radiobutton_BT, loading_BT);
				radiobutton_AirplanMode.IsEnabled = true;
				radiobutton_NetworkSharing.IsEnabled = true;
			}
		}
		//------------------------------------------------------------------------------------------------------
		#endregion
		//-----------------------------------------------------------------------------------------------------
		//------------------------------------------------------------------------------------------------------
		#region 3G
		//-----------------------------------------------------------------------------------------------------
		//-------------------------------
		private async void G3Control(object sender)
		{
			try
			{
				// Same sequence again for the 3G radio with CMD_3G_SET, with airplane mode and
				// network sharing locked during the call.
				border_3G_ErrorInfo.Height = 0;
				textblock_3G_ErrorInfo.Text = "";
				//------------------------------------------
				radiobutton_AirplanMode.IsEnabled = false;
				radiobutton_NetworkSharing.IsEnabled = false;
				//-------------------------------
				StartLoading(radiobutton_3G, loading_3G);
				var infodata = new NAMEDPIPE_COMMAND();
				infodata.Command = Convert.ToInt32(SERVICE_COMMAND.CMD_3G_SET);
				infodata.State = (sender as RadioButton).IsChecked ? 1 : 0;
				infodata = await Task.Run<NAMEDPIPE_COMMAND>(() =>
				{
					CSMethods.SendNamedPipeCommand(ref infodata, NAMEDPIPE_RMSERVICE_CCOMMAND);
					return infodata;
				});
				//-------------------------------
				if (infodata.Command == 0)
				{
					// The shared error text is placed in the 3G error area, the only place this
					// handler reports a failed reply.
					ShowErrorInfo(border_3G_ErrorInfo, textblock_3G_ErrorInfo, (Application.Current.Resources["MUI_RadioControlError"]).ToString());
				}
			} catch (Exception ex)
			{
				Log.LogWrite(log, LogType.Error, MethodBase.GetCurrentMethod().Name, "An error occurred: " + ex.Message);
			} finally
			{
				//--------------------------
				StopLoading(radiobutton_3G, loading_3G);
				radiobutton_AirplanMode.IsEnabled = true;
				radiobutton_NetworkSharing.IsEnabled = true;
			}
		}
		//------------------------------------------------------------------------------------------------------
		#endregion
		//-----------------------------------------------------------------------------------------------------
		//------------------------------------------------------------------------------------------------------
		#region GPS
		//-----------------------------------------------------------------------------------------------------
		//-------------------------------
		private async void GPSControl(object sender)
		{
			try
			{
				// Unlike the handlers above, GPS locks no other radio while its command runs; only
				// its own loading indicator is shown.
				border_GPS_ErrorInfo.Height = 0;
				textblock_GPS_ErrorInfo.Text = "";
				//-------------------------
				StartLoading(radiobutton_GPS, loading_GPS);
				var infodata = new NAMEDPIPE_COMMAND();
				infodata.Command = Convert.ToInt32(SERVICE_COMMAND.CMD_GPS_SET);
				infodata.State = (sender as RadioButton).IsChecked ? 1 : 0;
				infodata = await Task.Run<NAMEDPIPE_COMMAND>(() =>
				{
					CSMethods.SendNamedPipeCommand(ref infodata, NAMEDPIPE_RMSERVICE_CCOMMAND);
					return infodata;
				});
				//-------------------------
				if (infodata.Command == 0)
				{
					ShowErrorInfo(border_GPS_ErrorInfo, textblock_GPS_ErrorInfo, (Application.Current.Resources["MUI_RadioControlError"]).ToString());
				}
			} catch (Exception ex)
			{
				// The error path only logs. The GPS error area stays hidden, because ShowErrorInfo
				// is reached only when a reply arrives with Command 0.
				Log.LogWrite(log, LogType.Error, MethodBase.GetCurrentMethod().Name, "An error occurred: " + ex.Message);
			} finally
			{
				//------------------------
				StopLoading(radiobutton_GPS, loading_GPS);
			}
		}
		//------------------------------------------------------------------------------------------------------
		#endregion
		//-----------------------------------------------------------------------------------------------------
		//------------------------------------------------------------------------------------------------------
		#region NFC
		//-----------------------------------------------------------------------------------------------------
		//-------------------------------
		private async void NFCControl(object sender)
		{
			try
			{
				// NFC follows the GPS variant: no other radio is disabled, and CMD_NFC_SET carries
				// the checked state as 1 or 0.
				border_NFC_ErrorInfo.Height = 0;
				textblock_NFC_ErrorInfo.Text = "";
				//-----------------------------
				StartLoading(radiobutton_NFC, loading_NFC);
				var infodata = new NAMEDPIPE_COMMAND();
				infodata.Command = Convert.ToInt32(SERVICE_COMMAND.CMD_NFC_SET);
				infodata.State = (sender as RadioButton).IsChecked ? 1 : 0;
				infodata = await Task.Run< NAMEDPIPE_COMMAND>(() =>
				{
					CSMethods.SendNamedPipeCommand(ref infodata, NAMEDPIPE_RMSERVICE_CCOMMAND);
					return infodata;
				});
				//-------------------------------
				if (infodata.Command == 0)
				{
					// As in the other handlers, only a Command of 0 in the reply shows the shared
					// error text, here under the NFC radio.
					ShowErrorInfo(border_NFC_ErrorInfo, textblock_NFC_ErrorInfo, (Application.Current.Resources["MUI_RadioControlError"]).ToString());
				}
			} catch (Exception ex)
			{
				// Logging happens before finally stops the NFC loading indicator, so the indicator
				// is cleared on the error path as well.
				Log.LogWrite(log, LogType.Error, MethodBase.GetCurrentMethod().Name, "An error occurred: " + ex.Message);
			} finally
			{
				//-------------------------
				StopLoading(radiobutton_NFC, loading_NFC);
			}
		}
		//------------------------------------------------------------------------------------------------------
		#endregion
		//-----------------------------------------------------------------------------------------------------
	}
}
