/*
 * Displays a string in which links are written as [[address|label]]. Whenever Content changes, the
 * inlines are rebuilt: a plain Run for the text before each marker, then a Hyperlink holding the
 * label. Content with no markers is shown as plain Text, and null or whitespace content leaves the
 * block empty.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using System.Windows.Documents;

namespace ObvoTia.Controls
{
    public class TextBlockWithLinks : TextBlock
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(string), typeof(TextBlockWithLinks),
                new PropertyMetadata(null, new PropertyChangedCallback(Content_Changed)));

        public string Content
        {
            get { return (string)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        private static void Content_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBlockWithLinks textBlock = (TextBlockWithLinks)d;

            string content = textBlock.Content;


            // Clearing first stops links from earlier values from piling up on each change.
            textBlock.Inlines.Clear();
            if (string.IsNullOrWhiteSpace(content))
                return;

            // 替换换行
            content = Regex.Replace(content, @"(\r\n)", "\n");

            // Lazy groups make each match take the shortest text before the next [[, and href
            // stops at the first |; e.g. 'See [[U|L]] now' gives textBefore 'See ', href 'U' and
            // text 'L', with ' now' left for the tail.
            MatchCollection matches = Regex.Matches(content, @"(?<textBefore>[\s\S]*?)\[\[(?<href>.*?)\|(?<text>.*?)\]\]");

            if (matches.Count > 0)
            {
                Match lastMatch = null;

                // 解析匹配的文本
                foreach (Match match in matches)
                {
                    string textBefore = match.Groups["textBefore"].Value;
                    string href = match.Groups["href"].Value.Trim();
                    string text = match.Groups["text"].Value.Trim();

                    // 添加匹配前的文本
                    Run run = new Run();
                    run.Text = textBefore;
                    textBlock.Inlines.Add(run);

                    // 为链接文本创建一个Hyperlink
                    Hyperlink hyperlink = new Hyperlink();
                    // new Uri throws UriFormatException when href is not an absolute URI, after
                    // the inlines before it have already been added.
                    hyperlink.NavigateUri = new Uri(href);
                    TextBlock target = new TextBlock();
                    target.Text = text;
                    hyperlink.Inlines.Add(target);
                    textBlock.Inlines.Add(hyperlink);

                    lastMatch = match;
                }

                // 添加剩余的文本
                string textAfter = content.Substring(lastMatch.Index + lastMatch.Length);
                Run lastRun = new Run();
                lastRun.Text = textAfter;
                textBlock.Inlines.Add(lastRun);
            }
            else
            {
                // 如果没有匹配，只显示原始文本
                textBlock.Text = content;
            }
        }
    }


}
