/*
 * Wraps an MCP2221 USB-to-I2C bridge, driven through the mcp2221_dll_m library, for a Windows
 * Forms tool. PgmAdapter counts the devices that match a fixed vendor and product id, opens the
 * first one, sets up its GPIO pins and its DAC and ADC references, and reports status to the main
 * form's list box. The MCP2221Ptr handle and the device_connected flag are shared by its methods.
 * ConnectMCP2221A sets both and must run before setupMCP2221A_IO, SetDacValue, GetAnalogVoltages
 * or SetVoltage, all of which pass the handle to the library. Disconnect clears the flag and
 * closes the handle.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using mcp2221_dll_m;

namespace PS2PROconfig
{
    /// <summary>
    /// Pairs a string with a byte; the parameterless constructor gives an empty string and zero.
    /// </summary>
    class kbkey
    {
        private byte _khex;
        private string _kstr = "";
        public kbkey(string skey,byte hkey)
        {
            _kstr = skey;
            _khex = hkey;
        }
        public kbkey()
        {
            _kstr = "";
            _khex = 0;
        }
        public byte khex
        {
            get { return _khex; }
            set { _khex = value; }
        }
        public string kstr
        {
            get { return _kstr; }
            set { _kstr = value; }
        }
    }
    class PgmAdapter
    {
        /// <summary>
        /// Set only by InitUSBport; SearchForProgramAdapter counts into a local and leaves this
        /// unchanged.
        /// </summary>
        private uint PScount;
        
        /// <summary>
        /// This vendor and product id pair is passed to every enumerate and open call, so only
        /// devices reporting it are counted or opened.
        /// </summary>
        private const UInt32 PSvid = 0x04d8;
        private const UInt32 PSpid = 0x00dd;
        private const UInt32 i2c_Speed = 100000;
        private const UInt32 ps_bytes = 24;
        private PS2PROconfig.Form1 main;
        private const byte ps_address = 0x1A; 
        private const byte use7bitAddress = 1;
        private const byte use8bitAddress = 0;
        
        
        private bool device_connected = false;
        private byte[] PSbytes = new byte[ps_bytes];
        private byte[] Outbytes = new byte[ps_bytes];
        private byte[] GPIOS = new byte[4];
        public IntPtr MCP2221Ptr;
        /// <summary>
        /// InitUSBport enables it with a 300 ms interval when at least one device is found.
        /// </summary>
        private System.Windows.Forms.Timer ledtimer = new System.Windows.Forms.Timer();

        public PgmAdapter(PS2PROconfig.Form1 mainform)
        {
            main = mainform;
        }

        /// <summary>
        /// Stores the count of matching devices in PScount and reports it to the form; it does not
        /// open a device.
        /// </summary>
        public string InitUSBport()
        {
            
            PScount =  GetDeviceCount(PSvid, PSpid);
            if (0 == PScount)
            {
                main.AddToListBox("WARNING - Could not find any USB connected I2C Interfaces");
               
            }
            else
            {
                main.AddToListBox("Found " + PScount.ToString() + " MCP2221 USB/I2C interfaces");
                ledtimer.Enabled = true;
                ledtimer.Interval = 300;
                
            }
            return "good";
        }

        /// <summary>
        /// The library returns the count through the ref argument, so response starts at 0 and
        /// keeps that value if the call never writes it.
        /// </summary>
        private UInt32 GetDeviceCount(UInt32 uvid,UInt32 upid)
        {
            UInt32 response = 0;
            MCP2221.M_Mcp2221_GetConnectedDevices(uvid, upid, ref response);
            
            return response;
        }
        
        
        /// <summary>
        /// The library takes the storage selector before the value, so sram is the selector and b
        /// is the DAC value.
        /// </summary>
        public void SetDacValue(byte b,byte sram)
        {
            MCP2221.M_Mcp2221_SetDacValue(MCP2221Ptr, sram, b);
            
        }
        /// <summary>
        /// Reads three ADC channels into the array: channel 0 goes to current, channel 1 to
        /// voltage, and channel 2 is read but not returned. The library's status code is returned
        /// unchanged.
        /// </summary>
        public int GetAnalogVoltages(ref int current,ref int voltage)
        {
            UInt32[] adc_values;
            int result;
            adc_values = new uint[3];
            adc_values[0] = 0;
            adc_values[1] = 0;
            result = MCP2221.M_Mcp2221_GetAdcData(MCP2221Ptr, adc_values);
            current = (int)adc_values[0];
            voltage = (int)adc_values[1];
            return result;

        }
        /// <summary>
        /// Only pin 0 depends on the argument: a voltage of 10 writes 0 and any other value writes
        /// 1, while the other three entries are 255. Returns true only when the library returns 0.
        /// </summary>
        public bool SetVoltage(byte voltage)
        {
            byte[] Outputvalues = new Byte[4];
            if (voltage == 10) Outputvalues[0] = 0;
            else Outputvalues[0] = 1;
            Outputvalues[1] = 255;
            Outputvalues[2] = 255;
            Outputvalues[3] = 255;

            if (MCP2221.M_Mcp2221_SetGpioValues(MCP2221Ptr, Outputvalues) == 0) return true;
            else return false;
        }

        /// <summary>
        /// Fails with false unless ConnectMCP2221A has opened a device, or when the DLL rejects a
        /// write. storage_select is passed straight to every DLL call here; ConnectMCP2221A passes 1.
        /// </summary>
        public bool setupMCP2221A_IO(byte storage_select)
        {
            byte[] enabled = new byte[4];
            byte[] direction = new byte[4];
            byte[] Outputvalues = new byte[4];
            bool OPresult = true;
            byte vref = 0;
            byte dacvalue = 0;
            
            try
            {
                if (device_connected)
                {
                    enabled[0] = 0;
                    direction[0] = 0;
                    Outputvalues[0] = 1;

                    enabled[1] = 2;
                    direction[1] = 1;
                    Outputvalues[1] = 255;

                    enabled[2] = 2;
                    direction[2] = 1;
                    Outputvalues[2] = 255;


                    enabled[3] = 3;
                    direction[3] = 0;
                   
                    Outputvalues[3] = 255;
                    // A failing call only clears OPresult, so the later writes still run, and the
                    // method reports false if any write failed.
                    if (MCP2221.M_Mcp2221_SetGpioSettings(MCP2221Ptr, storage_select, enabled, direction, Outputvalues) != 0) OPresult = false;
                    // The DAC reference selector 3 and DAC value 2 go to the same storage as the
                    // GPIO settings, followed by ADC reference selector 3.
                    if (MCP2221.M_Mcp2221_SetDacVref(MCP2221Ptr, storage_select, 3) != 0) OPresult = false;
                    if (MCP2221.M_Mcp2221_SetDacValue(MCP2221Ptr, storage_select, 2) != 0) OPresult = false;
                    // The read-back values in vref and dacvalue are never checked; a failed write
                    // shows in its return code.
                    MCP2221.M_Mcp2221_GetDacVref(MCP2221Ptr, storage_select, ref vref);
                    MCP2221.M_Mcp2221_GetDacValue(MCP2221Ptr, storage_select, ref dacvalue);
                    if (MCP2221.M_Mcp2221_SetAdcVref(MCP2221Ptr, storage_select, 3) != 0) OPresult = false;
                }
                else
                {
                    OPresult = false;
                }

                return OPresult;
            }
            catch (Exception e)
            {
                // Exceptions from the library are shown in a message box instead of propagating,
                // and the method reports false.
                MessageBox.Show("Error in setup .. " + e.ToString());
                return false;
            }

        }
        public int SearchForProgramAdapter()
        {
            UInt32 pscount = 0;
            
            pscount = GetDeviceCount(PSvid,PSpid);
            
            
            // The count comes back as an int.
            if (pscount < 0) return -1;
            return (int)pscount;
           
            
            
        }
        public bool Disconnect()
        {
            try
            {
                // The flag is cleared before closing, so the adapter stays marked disconnected
                // even if Close throws. Then false is returned after logging to the form.
                device_connected = false;

                if (MCP2221Ptr != IntPtr.Zero)
                {
                    MCP2221.M_Mcp2221_Close(MCP2221Ptr);
                }
                return true;
            }
            catch
            {
                main.AddToListBox("Failed to disconnect MCP2221");
                
                return false;
            }

        }
        /// <summary>
        /// Opens the device at index 0 among the matching ones and judges success by the library's
        /// last-error code. Any exception, or a non-zero error code, returns false with
        /// device_connected left false.
        /// </summary>
        public bool ConnectMCP2221A()
        {
            device_connected = false;
            
            
            try
            {
                
                MCP2221Ptr = MCP2221.M_Mcp2221_OpenByIndex(PSvid, PSpid, 0);
                
                if (MCP2221.M_Mcp2221_GetLastError() == 0)
                {
                    // The handle is read as 64 bits, so an address above 32 bits neither throws nor
                    // reads as negative.
                    if (MCP2221Ptr.ToInt64() >= 0)
                    {
                        device_connected = true;
                        // The setup result is not checked, so the connection counts as successful
                        // even when pin or DAC setup fails.
                        setupMCP2221A_IO(1);
                    }
                    else device_connected = false;
                }
    
                return device_connected;
            }
            catch
            {
                return false;
            }
            
        }
                            
        

    }
    /// <summary>
    /// Groups a string with two byte fields.
    /// </summary>
    struct model
    {
        public string modelno;
        public Byte voltage;
        public Byte clim;
    }
    
}
