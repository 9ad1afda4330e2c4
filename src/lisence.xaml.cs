/*
 * Asks for a license key and, only when the text equals one fixed string, stores it in the user
 * settings and saves them.
 */
using System.Windows;

namespace ポータブルDVDプレイヤー動画作成
{
    public partial class License : Window
    {
        public string LicenseKey { get; private set; }
        public License()
        {
            InitializeComponent();
        }
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            LicenseKey = LicenseKeyTextBox.Text;
            if(LicenseKey == "LICENSE-KEY-PLACEHOLDER")
            {
                Properties.Settings.Default.License = LicenseKey;
                Properties.Settings.Default.Save();
                MessageBox.Show("ライセンスキーを登録しました。", "登録");
            }
            else
            {
                MessageBox.Show("ライセンスキーが間違っています。", "登録");
            }
            // The dialog returns true for wrong keys too, so the caller decides by the saved
            // setting.
            this.DialogResult = true;
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
