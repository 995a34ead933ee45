using System;
using System.Linq;
using Xunit;

namespace PS2PROconfig.Tests
{
    // Every test that sets the stand-in's environment variables stays in this class, so none run in parallel.
    public class AdapterTests
    {
        private Form1 Start(string adapters)
        {
            Environment.SetEnvironmentVariable("MCP2221_ADAPTERS", adapters);
            Form1 form = new Form1();
            form.Show();
            return form;
        }

        [Fact]
        public void StartLogsHowManyAdaptersWereFound()
        {
            using (Form1 form = Start("2"))
            {
                Assert.Contains("Found 2 MCP2221 USB/I2C interfaces", form.listBox1.Items.Cast<string>());
                Assert.Equal(2, form.adapter.SearchForProgramAdapter());
            }
            using (Form1 form = Start("0"))
            {
                Assert.Contains("WARNING - Could not find any USB connected I2C Interfaces", form.listBox1.Items.Cast<string>());
                Assert.Equal(0, form.adapter.SearchForProgramAdapter());
            }
        }
    }
}
