using System;
using System.Windows.Forms;

namespace PS2PROconfig
{
    public class Form1 : Form
    {
        internal ListBox listBox1 = new ListBox();
        internal PgmAdapter adapter;

        public Form1()
        {
            Text = "PS2PROconfig";
            listBox1.Dock = DockStyle.Fill;
            Controls.Add(listBox1);
            adapter = new PgmAdapter(this);
            Load += Form1_Load;
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            adapter.InitUSBport();
        }

        public void AddToListBox(string text)
        {
            listBox1.Items.Add(text);
        }
    }
}
