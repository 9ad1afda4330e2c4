/*
 * Converts each MP4 in a chosen folder to an NTSC DVD MPEG with ffmpeg, one file after another,
 * but only once a license key has been saved. The click handler first checks the license setting.
 * It then lets the user pick a folder and lists that folder's MP4s in the list box. Next it
 * deletes earlier .mpeg outputs of those files. Finally it runs ffmpeg for each file, highlighting
 * the current item and advancing the progress bar. Failures feed one shared flag, so a single
 * summary message appears at the end.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;
using Button = System.Windows.Controls.Button;
using MessageBox = System.Windows.MessageBox;

namespace ポータブルDVDプレイヤー動画作成;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }

    private async void SelectFolderButton_Click(object sender, RoutedEventArgs e)
    {
        if (Properties.Settings.Default.License == "")
        {
            MessageBox.Show("接続にはライセンスキーが必要です。", "情報");
            License License = new License();
            var result = License.ShowDialog();
            // Cancelling the license dialog shuts the whole application down, not just this click.
            if (result == false)
            {
                System.Windows.Application.Current.Shutdown();
                return;
            }
            // OK closes the dialog with true whether or not the key matched, so the stored setting
            // is read again and only a saved key lets the handler go on.
            if (Properties.Settings.Default.License == "")
            {
                System.Windows.Application.Current.Shutdown();
                return;
            }
        }
        using (FolderBrowserDialog dialog = new FolderBrowserDialog())
        {
            dialog.Description = "MP4ファイルを検索するフォルダを選択してください";
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string folderPath = dialog.SelectedPath;
                string[] mp4Files = Directory.GetFiles(folderPath, "*.mp4", SearchOption.TopDirectoryOnly);
                if (mp4Files.Any())
                {
                    Mp4FileListBox.ItemsSource = mp4Files;
                    // These short delays yield to the dispatcher so the list, highlight and status
                    // text can render before the next step runs.
                    await Task.Delay(100);
                    //変換先のmpegファイルがあれば削除する。
                    string[] mpegFiles = mp4Files.Select(f => System.IO.Path.ChangeExtension(f, ".mpeg")).Where(File.Exists).ToArray();
                    // Only the outputs of the listed MP4s are deleted; other .mpeg files in the
                    // folder stay.
                    if (mpegFiles.Any())
                    {
                        foreach (string file in mpegFiles)
                        {
                            File.Delete(file);
                        }
                    }

                    ProgressBar.Maximum = mp4Files.Length;
                    ProgressBar.Value = 0;
                    StatusText.Text = "処理中です...";
                    bool failed = false;
                    // The item count equals mp4Files.Length because ItemsSource was set to that
                    // same array, so indexing mp4Files[i] stays in range.
                    for (int i = 0; i < Mp4FileListBox.Items.Count; i++)
                    {
                        string filePath = mp4Files[i];
                        // ContainerFromIndex returns null for rows the list has not generated,
                        // such as ones virtualized out of view, so those rows are simply not
                        // highlighted.
                        ListBoxItem listBoxItem = Mp4FileListBox.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;
                        if (listBoxItem != null)
                        {
                            listBoxItem.Background = new SolidColorBrush(System.Windows.Media.Colors.Yellow);
                            await Task.Delay(100);
                        }

                        ProgressBar.Value = i + 1;
                        StatusText.Text = $"処理中のファイル {i + 1} of {mp4Files.Length}";
                        await Task.Delay(100);

                        // The output name swaps the extension for ".mpeg", so clip.MP4 becomes clip.mpeg.
                        string arguments = $"-i \"{filePath}\" -target ntsc-dvd -vcodec mpeg2video  -s 720x480 \"{System.IO.Path.ChangeExtension(filePath, ".mpeg")}\"";
                        // File.Exists resolves this bare name against the current working
                        // directory, so conversion runs only when ffmpeg.exe is found there.
                        string ffmpeg = "ffmpeg.exe";
                        if (System.IO.File.Exists(ffmpeg))
                        {
                            try
                            {
                                using System.Diagnostics.Process p = new System.Diagnostics.Process();
                                p.StartInfo.FileName = ffmpeg;
                                p.StartInfo.Arguments = arguments;
                                p.StartInfo.UseShellExecute = false;
                                p.StartInfo.CreateNoWindow = true;
                                p.Start();
                                // Awaiting the exit keeps the window responsive; a nonzero exit
                                // code sets the flag, but the loop still moves on to the next
                                // file.
                                await p.WaitForExitAsync();
                                failed |= p.ExitCode != 0;
                            }
                            catch(Exception ex)
                            {
                                MessageBox.Show("Failed to open ffmpeg: " + ex.Message);
                                failed = true;
                            }
                        }
                        else
                        {
                            // Because the check sits inside the loop, a missing ffmpeg shows this
                            // message once for every listed file.
                            MessageBox.Show("ffmpegが見つかりません。");
                            failed = true;
                        }
                    }
                    MessageBox.Show(failed ? "動画作成に失敗したファイルがあります。" : "動画作成が完了しました。");
                }
                else
                {
                    MessageBox.Show("MP4ファイルが見つかりませんでした。","情報",MessageBoxButton.OK,MessageBoxImage.Information);
                }
            }
        }
    }
}
