using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using AlvoNor;

namespace AlvoNorExample
{
    /// <summary>
    /// A text line and two buttons: "Capture" opens AlvoNor's screenshot dialog and shows the saved
    /// path, "Recognize" opens the full-screen overlay and shows the first word under each dragged
    /// box.
    /// </summary>
    public class MainWindow : Window
    {
        private Ocr ocr = new Ocr();
        private TextBlock ResultText = new TextBlock();

        public MainWindow()
        {
            this.Title = "AlvoNor Example";
            this.Width = 400;
            this.SizeToContent = SizeToContent.Height;

            Button CaptureBtn = new Button();
            CaptureBtn.Content = "Capture";
            CaptureBtn.Click += CaptureBtn_Click;

            Button RecognizeBtn = new Button();
            RecognizeBtn.Content = "Recognize";
            RecognizeBtn.Click += RecognizeBtn_Click;

            StackPanel Panel = new StackPanel();
            Panel.Margin = new Thickness(10);
            Panel.Children.Add(ResultText);
            Panel.Children.Add(CaptureBtn);
            Panel.Children.Add(RecognizeBtn);
            this.Content = Panel;
        }

        private void CaptureBtn_Click(object sender, RoutedEventArgs e)
        {
            // The path is empty when the dialog was cancelled.
            ResultText.Text = ocr.CallCapture(this);
        }

        private void RecognizeBtn_Click(object sender, RoutedEventArgs e)
        {
            ocr.CallFullScreenRecogContinuously(this, (UInt32)RecognizeLang.ENGLISH_MODE, ShowFirstWord);
        }

        private void ShowFirstWord(List<OcrResultStruct> words)
        {
            if (words == null)
            {
                ResultText.Text = "-----";
            }
            else
            {
                ResultText.Text = words[0].resultString;
            }
        }

        [STAThread]
        public static void Main()
        {
            new Application().Run(new MainWindow());
        }
    }
}
