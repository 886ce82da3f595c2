// Hosts BrilaTra as an application does: the silent upgrade check when its main form is shown, a
// button for the interactive check, and Abort when the form closes.
// Usage: UpgradeCheckExample.exe CURRENT_VERSION APP_NAME
using System;
using System.Globalization;
using System.Windows.Forms;
using SyvoTia;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        Form mainForm = new Form { Text = args[1] + " v" + args[0] };
        BrilaTra upgradeChecker = new BrilaTra(mainForm, double.Parse(args[0], CultureInfo.InvariantCulture), args[1]);
        Button checkButton = new Button { Text = "Check for Upgrades", Dock = DockStyle.Fill };
        checkButton.Click += delegate { upgradeChecker.check_Upgrade(true); };
        mainForm.Controls.Add(checkButton);
        mainForm.Shown += delegate { upgradeChecker.check_Upgrade(false); };
        mainForm.FormClosing += delegate { upgradeChecker.Abort(); };
        Application.Run(mainForm);
    }
}
