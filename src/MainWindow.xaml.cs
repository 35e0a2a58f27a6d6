/*
 * A WPF window that collects links from a web page. The search handler fetches the URL in the text
 * box, pulls href/src values and absolute URLs out of the HTML, resolves relative ones against the
 * page address and appends them to the list box lbox. For depths above one, it then fetches each
 * listed item that looks like a page, level by level, so the list box also serves as the crawl
 * queue. After deduplication the list is copied into searchResults, which the file-type checkboxes
 * filter and the export button writes to a text file.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace 网站搜索
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Snapshot of the list box taken at the end of each search. It is null until the first
        /// search finishes, and Refresh checks for that.
        /// </summary>
        private string[] searchResults;

        public MainWindow()
        {
            InitializeComponent();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Ends the whole process with exit code 0, not just this window.
            Environment.Exit(0);
        }

        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void btnMax_Click(object sender, RoutedEventArgs e)
        {
            // Only maximizes; nothing here restores Normal, so a second click leaves the window
            // maximized.
            this.WindowState = WindowState.Maximized;
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove must run while the left button is down, which this handler's event
            // guarantees.
            this.DragMove();
        }

        private void checkBox_video_Click(object sender, RoutedEventArgs e)
        {
            // Patterns are unanchored and case-insensitive, so an extension matches anywhere in
            // the URL; for example ".TS" also matches "a.tsx".
            Refresh((CheckBox)sender, @"(?i)\.DVR-MS|\.DIVX|\.M4V|\.M2V|\.PART|\.VP6|\.RAM|\.RMM|\.SWF|\.TRP|\.FLC|\.FLI|\.AVI|\.ASF|\.WMV|\.AVS|\.FLV|\.MKV|\.MOV|\.3GP|\.MP4|\.MPG|\.MPEG|\.DAT|\.OGM|\.VOB|\.RM|\.RMVB|\.TS|\.TP|\.IFO|\.NSV|\.M2TS");
        }
        private void checkBox_voice_Click(object sender, RoutedEventArgs e)
        {
            Refresh((CheckBox)sender, @"(?i)\.MP3|\.AAC|\.WAV|\.WMA|\.CDA|\.FLAC|\.M4A|\.MID|\.MKA|\.MP2|\.MPA|\.MPC|\.APE|\.OFR|\.OGG|\.RA|\.WV|\.TTA|\.AC3|\.DTS");
        }
        private void checkBox_pic_Click(object sender, RoutedEventArgs e)
        {
            Refresh((CheckBox)sender, @"(?i)\.bmp|\.jpg|\.png|\.tiff|\.gif|\.pcx|\.tga|\.exif|\.fpx|\.svg|\.psd|\.cdr|\.pcd|\.dxf|\.ufo|\.eps|\.ai|\.raw|\.WMF|\.webp");
        }
        private void checkBox_txt_Click(object sender, RoutedEventArgs e)
        {
            // ".ai", ".eps" and ".cdr" also appear in the picture pattern, so such URLs pass both
            // filters.
            Refresh((CheckBox)sender, @"(?i)\.txt|\.pdf|\.zip|\.7z|\.rar|\.doc|\.docx|\.xls|\.xlsx|\.ppt|\.pptx|\.dwg|\.c4d|\.fbx|\.3ds|\.ini|\.sql|\.wps|\.ai|\.eps|\.cdr|\.rtf");
        }

        /// <summary>
        /// Filters the snapshot from the last search, not the current list; before any search
        /// searchResults is null and nothing changes. Each box replaces the list on its own, so
        /// checked boxes do not combine, and unchecking restores the whole snapshot.
        /// </summary>
        private void Refresh(CheckBox c, string regString)
        {
            if (c.IsChecked == true && searchResults != null)
            {
                lbox.Items.Clear();
                Regex reg = new Regex(regString);
                for (int i = 0; i < searchResults.Length; i++)
                {
                    if (reg.IsMatch(searchResults[i])) { lbox.Items.Add(searchResults[i]); }
                }
            }
            if (c.IsChecked == false && searchResults != null)
            {
                lbox.Items.Clear();
                for (int i = 0; i < searchResults.Length; i++)
                {
                    lbox.Items.Add(searchResults[i]);
                }
            }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        { try { getUrllst(txtUrl.Text); } catch { }
            int levelStart = 0;
            Regex r = new Regex(@"\.shtml|\.html|\.asp|\.jsp|\.php|\.htm|\.shtm");
            if (cBox.Text.Trim() != "1")
            {
                // Each iteration is one extra level. For example, depth 3 runs twice: first on the
                // start page's links, then on the links found on those pages.
                for (int i = 1; i < int.Parse(cBox.Text); i++)
                {
                    {
                        // Captured before fetching, so items appended during this level are walked
                        // only in the next one.
                        int count = lbox.Items.Count;
                        for (int y = levelStart; y < count; y++)
                        {
                            // The page pattern matches anywhere in the string, so ".htm" inside a
                            // query string also qualifies.
                            if (r.IsMatch(lbox.Items[y].ToString()))
                            {
                                getUrllst(lbox.Items[y].ToString());
                            }
                        }
                        // The next depth level starts at the first item added during this level,
                        // so links followed at earlier levels are not fetched again.
                        levelStart = count;
                    }
                }
            }
            // Runs only once after all levels, so duplicates can still be fetched more than once
            // during the crawl.
            RemoveDuplicates(lbox);
            int c = lbox.Items.Count;
            searchResults = new string[c];
            for (int i = 0; i < c; i++) { searchResults[i] = lbox.Items[i].ToString(); }
        }
        private void getUrllst(string Url)
        {
            string urlmodel = @"(http|https)://.*?(?=/|$)";
            Regex urlmodelregex = new Regex(urlmodel);
            if (urlmodelregex.IsMatch(Url))
            {
                try
                {
                    string Pagesinfo = GetResponse(Url);
                    // The first alternative takes whatever lies between href=" or src=" and the
                    // next quote; the second takes bare absolute URLs in the text.
                    Regex myReg = new Regex("((?<=(href|src)\\=\").*?(?=\"))|((http|https)://([\\w-]+\\.)+[\\w-]+(/[\\w- ./?%&=]*)?)");
                    MatchCollection matches = myReg.Matches(Pagesinfo);
                    for (var i = 0; i < matches.Count; i++)
                    {
                        // Strips tags, entities and every space; for example "a&amp;b" becomes
                        // "ab".
                        string urlxinxi = ReplaceHtmlTag(matches[i].Groups[0].Value).Replace(" ", "");
                        if (!urlmodelregex.IsMatch(urlxinxi))
                        {
                            if (!matches[i].Groups[0].Value.IndexOf("http://").Equals(-1) || !matches[i].Groups[0].Value.IndexOf("https://").Equals(-1))
                            {
                            }
                            else
                            {
                                urlxinxi = new Uri(new Uri(Url), matches[i].Groups[0].Value).ToString();
                            }
                        }

                        // Every match is appended, including scripts and images; filtering happens
                        // later.
                        lbox.Items.Add(urlxinxi);
                    }
                }
                catch { }
            }
        }

        public string GetResponse(string url)
        {
            if (url != "")
            {
                HttpClient http = new HttpClient();
                // Blocks the UI thread on .Result until the whole body is read. Removing CRLF
                // pairs lets an attribute value that spans a Windows line break match, since .*?
                // does not cross newlines.
                string content = http.GetAsync(url).Result.Content.ReadAsStringAsync().Result;
                return content.Replace("\r\n", "");
            }
            else
                return "";
        }
        private static string ReplaceHtmlTag(string html, int length = 0)
        {
            // With length at its default 0, nothing is truncated; no caller here passes it.
            string strText = System.Text.RegularExpressions.Regex.Replace(html, "<[^>]+>", "");
            strText = System.Text.RegularExpressions.Regex.Replace(strText, "&[^;]+;", "");
            if (length > 0 && strText.Length > length)
                return strText.Substring(0, length);
            return strText;
        }

        private void txtUrl_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // sender is the text box rather than the button, which the search handler ignores.
                btnSearch_Click(sender, e);
            }
        }

        private void RemoveDuplicates(ListBox listBox)
        {
            // Pairwise comparison. After RemoveAt, j-- makes the item that shifted into slot j get
            // compared too; string Equals is ordinal and case-sensitive.
            for (int i = 0; i < listBox.Items.Count; i++)
            {
                for (int j = i + 1; j < listBox.Items.Count; j++)
                {
                    if (listBox.Items[i].Equals(listBox.Items[j]))
                    {
                        listBox.Items.RemoveAt(j);
                        j--;
                    }
                }
            }
        }

        private void WriteListToTextFile(List<string> list, string txtFile)//文件写入函数
        {
            // FileMode.Create truncates any existing file, so the later Seek to 0 starts at an
            // empty stream.
            System.IO.FileStream aFile = new System.IO.FileStream(txtFile,
                System.IO.FileMode.Create, System.IO.FileAccess.Write);
            System.IO.StreamWriter sw = new System.IO.StreamWriter(aFile);
            //从文件开始处开始写入，如果要从文件最后开始写入则将0改为(int)sw.BaseStream.Length。
            sw.Flush();
            sw.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);
            for (int i = 0; i < list.Count; i++)
                sw.WriteLine(list[i]);
            sw.Flush();
            sw.Close();
            aFile.Close();
        }

        private void daochu_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

            sfd.Filter = "TXT文本|*.txt";
            // hh is the 12-hour hour, so 3:05:09 PM gives "网址03-05-09".
            sfd.FileName = "网址" + DateTime.Now.ToString("hh-mm-ss");
            List<string> urls = new List<string>();
            for (var i = 0; i < lbox.Items.Count; i++)
            {
                // Exports what the list box shows now, so an active filter limits the export.
                urls.Add(lbox.Items[i].ToString());
            }
            if (sfd.ShowDialog() == true)
            {
                WriteListToTextFile(urls, sfd.FileName);
            }
        }

        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            // searchResults keeps the last snapshot, so toggling a filter box brings the cleared
            // items back.
            lbox.Items.Clear();
        }
    }
}
