/*
 * Drives Form1 through its buttons the way a user would, then checks the last log line and the
 * state that MCP2221 keeps for the opened handle. The MCP2221_ADAPTERS variable sets how many
 * adapters the search finds, and MCP2221_ADC sets the channel readings. Start must set these
 * variables before the form is shown, because showing the form runs the search. Each form is
 * disposed at the end of its using block.
 */
using System;
using System.Linq;
using mcp2221_dll_m;
using Xunit;

namespace PS2PROconfig.Tests
{
    // Every test that sets the stand-in's environment variables stays in this class, so none run in parallel.
    public class AdapterTests
    {
        /// <summary>
        /// Sets the variables before Show, because Show raises Load and Load runs the search.
        /// Clearing MCP2221_ADC makes every channel read 0 unless a test sets it.
        /// </summary>
        private Form1 Start(string adapters)
        {
            Environment.SetEnvironmentVariable("MCP2221_ADAPTERS", adapters);
            Environment.SetEnvironmentVariable("MCP2221_ADC", null);
            Form1 form = new Form1();
            form.Show();
            return form;
        }

        /// <summary>
        /// Returns the newest log line; it throws if the list is empty.
        /// </summary>
        private string LastLine(Form1 form)
        {
            return (string)form.listBox1.Items[form.listBox1.Items.Count - 1];
        }

        [Fact]
        public void StartLogsHowManyAdaptersWereFound()
        {
            using (Form1 form = Start("2"))
            {
                Assert.Contains("Found 2 MCP2221 USB/I2C interfaces", form.listBox1.Items.Cast<string>());
                // The search reports the same count it logged.
                Assert.Equal(2, form.adapter.SearchForProgramAdapter());
            }
            using (Form1 form = Start("0"))
            {
                Assert.Contains("WARNING - Could not find any USB connected I2C Interfaces", form.listBox1.Items.Cast<string>());
                Assert.Equal(0, form.adapter.SearchForProgramAdapter());
            }
        }

        [Fact]
        public void ConnectOpensTheAdapterAndSetsItUp()
        {
            using (Form1 form = Start("1"))
            {
                form.buttonConnect.PerformClick();
                Assert.Equal("Connected to MCP2221", LastLine(form));
                byte vref = 0;
                byte value = 0;
                // Reads back through MCP2221 at storage 1 with the adapter's own handle, to check
                // the DAC vref and value that Connect leaves behind.
                MCP2221.M_Mcp2221_GetDacVref(form.adapter.MCP2221Ptr, 1, ref vref);
                MCP2221.M_Mcp2221_GetDacValue(form.adapter.MCP2221Ptr, 1, ref value);
                Assert.Equal(3, vref);
                Assert.Equal(2, value);
            }
            // With no adapters, the open fails and Connect logs the failure.
            using (Form1 form = Start("0"))
            {
                form.buttonConnect.PerformClick();
                Assert.Equal("Could not connect to MCP2221", LastLine(form));
            }
        }

        [Fact]
        public void SetVoltageNeedsAConnectedAdapter()
        {
            using (Form1 form = Start("1"))
            {
                // Before Connect there is no open handle, so setting the voltage must fail.
                form.numericVoltage.Value = 10;
                form.buttonVoltage.PerformClick();
                Assert.Equal("Could not set voltage level 10", LastLine(form));
                form.buttonConnect.PerformClick();
                form.buttonVoltage.PerformClick();
                Assert.Equal("Voltage level set to 10", LastLine(form));
            }
        }

        [Fact]
        public void SetDacSendsTheValue()
        {
            using (Form1 form = Start("1"))
            {
                form.buttonConnect.PerformClick();
                form.numericDac.Value = 31;
                form.buttonDac.PerformClick();
                byte value = 0;
                MCP2221.M_Mcp2221_GetDacValue(form.adapter.MCP2221Ptr, 1, ref value);
                Assert.Equal(31, value);
                Assert.Equal("DAC value sent: 31", LastLine(form));
            }
        }

        [Fact]
        public void ReadLogsCurrentAndVoltageOrTheError()
        {
            using (Form1 form = Start("1"))
            {
                // Reading before Connect fails with a nonzero error, whatever that error number
                // is.
                form.buttonRead.PerformClick();
                Assert.StartsWith("Could not read current and voltage, error ", LastLine(form));
                // The channels are read at each call, so setting them before Connect is enough;
                // the first two channels appear as current and voltage, and the third is not
                // shown.
                Environment.SetEnvironmentVariable("MCP2221_ADC", "512,300,0");
                form.buttonConnect.PerformClick();
                form.buttonRead.PerformClick();
                Assert.Equal("Current 512, voltage 300", LastLine(form));
            }
        }

        [Fact]
        public void DisconnectClosesTheAdapter()
        {
            using (Form1 form = Start("1"))
            {
                form.buttonConnect.PerformClick();
                form.buttonDisconnect.PerformClick();
                Assert.Equal("Disconnected MCP2221", LastLine(form));
                // After Disconnect the handle is closed, so setting the voltage fails again; the
                // value is 0 because the box was never changed.
                form.buttonVoltage.PerformClick();
                Assert.Equal("Could not set voltage level 0", LastLine(form));
            }
        }
    }
}
