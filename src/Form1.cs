/*
 * Builds a window with a top row of buttons and number boxes over a log list, and sends each
 * button's action to one PgmAdapter that the form creates and hands itself to. Every outcome is
 * written as a new line at the bottom of the list through AddToListBox. The USB search runs when
 * the form first loads and again on Search. Setting the voltage, setting the DAC or reading values
 * goes through whatever adapter Connect opened.
 */
using System;
using System.Windows.Forms;

namespace PS2PROconfig
{
    public class Form1 : Form
    {
        internal ListBox listBox1 = new ListBox();
        internal FlowLayoutPanel panel1 = new FlowLayoutPanel();
        internal Button buttonSearch = new Button();
        internal Button buttonConnect = new Button();
        internal Button buttonDisconnect = new Button();
        internal NumericUpDown numericVoltage = new NumericUpDown();
        internal Button buttonVoltage = new Button();
        internal NumericUpDown numericDac = new NumericUpDown();
        internal Button buttonDac = new Button();
        internal Button buttonRead = new Button();
        /// <summary>
        /// Built in the constructor with this form and shared by every handler below.
        /// </summary>
        internal PgmAdapter adapter;

        public Form1()
        {
            Text = "PS2PROconfig";
            Width = 700;
            listBox1.Dock = DockStyle.Fill;
            panel1.Dock = DockStyle.Top;
            panel1.AutoSize = true;
            // Capped at 255, so the byte cast in buttonVoltage_Click never wraps; the default
            // minimum of 0 and zero decimal places keep every value a whole byte.
            numericVoltage.Maximum = 255;
            numericVoltage.Width = 60;
            // Capped at 31, so the byte cast in buttonDac_Click keeps the chosen value, with 0 to
            // 31 the whole range.
            numericDac.Maximum = 31;
            numericDac.Width = 60;
            // The order of these calls sets the left-to-right order in the flow panel, so each
            // number box sits just before the button that uses it.
            AddButton(buttonSearch, "Search", buttonSearch_Click);
            AddButton(buttonConnect, "Connect", buttonConnect_Click);
            AddButton(buttonDisconnect, "Disconnect", buttonDisconnect_Click);
            panel1.Controls.Add(numericVoltage);
            AddButton(buttonVoltage, "Set voltage", buttonVoltage_Click);
            panel1.Controls.Add(numericDac);
            AddButton(buttonDac, "Set DAC", buttonDac_Click);
            AddButton(buttonRead, "Read", buttonRead_Click);
            // The list is added first so it is docked last: the top panel claims its strip, and
            // the filling list takes only the space left below it.
            Controls.Add(listBox1);
            Controls.Add(panel1);
            // Created last, after the controls exist; the USB search itself waits for Load.
            adapter = new PgmAdapter(this);
            // Load fires on the first Show, so the search runs when the window opens rather than
            // when the form is constructed.
            Load += Form1_Load;
        }

        /// <summary>
        /// Sets the caption, lets the button size itself to that text, wires the click and appends
        /// the button to the flow panel.
        /// </summary>
        private void AddButton(Button button, string text, EventHandler click)
        {
            button.Text = text;
            button.AutoSize = true;
            button.Click += click;
            panel1.Controls.Add(button);
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            adapter.InitUSBport();
        }

        private void buttonSearch_Click(object sender, EventArgs e)
        {
            // Repeats the search that ran on Load, which picks up adapters plugged in after start.
            adapter.InitUSBport();
        }

        private void buttonConnect_Click(object sender, EventArgs e)
        {
            if (adapter.ConnectMCP2221A()) AddToListBox("Connected to MCP2221");
            else AddToListBox("Could not connect to MCP2221");
        }

        private void buttonDisconnect_Click(object sender, EventArgs e)
        {
            // Only success is logged; a failed disconnect adds no line.
            if (adapter.Disconnect()) AddToListBox("Disconnected MCP2221");
        }

        private void buttonVoltage_Click(object sender, EventArgs e)
        {
            // For example, a value of 10 logs "Voltage level set to 10" when an adapter is
            // connected, and "Could not set voltage level 10" before Connect.
            if (adapter.SetVoltage((byte)numericVoltage.Value)) AddToListBox("Voltage level set to " + numericVoltage.Value);
            else AddToListBox("Could not set voltage level " + numericVoltage.Value);
        }

        private void buttonDac_Click(object sender, EventArgs e)
        {
            // For example, a box value of 31 is passed as byte 31 and logged as "DAC value sent:
            // 31".
            adapter.SetDacValue((byte)numericDac.Value, 1);
            AddToListBox("DAC value sent: " + numericDac.Value);
        }

        private void buttonRead_Click(object sender, EventArgs e)
        {
            int current = 0;
            int voltage = 0;
            // Both ref values start at 0 and are filled by the call; a result of 0 means success,
            // and any other result is logged as the error number.
            int result = adapter.GetAnalogVoltages(ref current, ref voltage);
            if (result == 0) AddToListBox("Current " + current + ", voltage " + voltage);
            else AddToListBox("Could not read current and voltage, error " + result);
        }

        /// <summary>
        /// Public so code outside the form can log. Every line is appended and none are removed, so
        /// the list keeps the whole session.
        /// </summary>
        public void AddToListBox(string text)
        {
            listBox1.Items.Add(text);
        }
    }
}
