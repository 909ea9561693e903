/*
 * Builds the installer's final page in code: a scrolling text message above an OK button at the
 * bottom right that calls OnOk. The message is built when the page loads, from the lists the
 * caller has set. A non-null failed-product list switches it to a failure report listing the
 * failed products and the kept errors; otherwise it lists the installed products. DebugMsg, when
 * present, is appended in both cases.
 */
using InsMan.Cmn;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace InsMan.InsPage
{
    /// <summary>
    /// 終了画面（インストール結果、またはエラーの表示）
    /// </summary>
    public class Finish : InstallPage
    {
        /// <summary>
        /// インストールした製品
        /// </summary>
        public List<InstallProduct> InstalledProductList { get; set; }

        /// <summary>
        /// インストールに選択した製品
        /// </summary>
        public List<ProductShape> SelectInstallProductShapeList { get; set; }

        /// <summary>
        /// インストールに失敗した製品
        /// </summary>
        public List<InstallProduct> ErrorProductLsit { get; set; }

        /// <summary>
        /// エラー内容（Log.GetAllError）
        /// </summary>
        public List<string> ExceptionList { get; set; }

        /// <summary>
        /// デバッグ表示
        /// </summary>
        public string DebugMsg { get; set; }

        public Finish()
        {
            // 表示内容はオブジェクト初期化子で設定されるため、表示時に画面を作る
            Loaded += (sender, e) => Content = MakeView();
        }

        private UIElement MakeView()
        {
            var okButton = new Button { Content = "OK", Width = 100, Margin = new Thickness(10), HorizontalAlignment = HorizontalAlignment.Right };
            okButton.Click += (sender, e) => OnOk();
            // The button is docked to the bottom and added first, so the scroll viewer added last
            // fills the rest of the panel.
            DockPanel.SetDock(okButton, Dock.Bottom);
            var panel = new DockPanel();
            panel.Children.Add(okButton);
            panel.Children.Add(new ScrollViewer { Content = new TextBlock { Text = MakeMessage(), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(10) } });
            return panel;
        }

        private string MakeMessage()
        {
            var msg = new StringBuilder();
            // Only null counts as success; an empty failed list still shows the failure heading.
            if (ErrorProductLsit != null)
            {
                msg.AppendLine("インストールに失敗しました。");
                // Each line is the name Config.ProductName gives for the data id, followed by the
                // product's text.
                foreach (var product in ErrorProductLsit) msg.AppendLine(string.Format("{0} {1}", Config.ProductName(product.DataIdShape), product.text));
                // A null error list is treated as empty.
                foreach (var error in ExceptionList ?? new List<string>()) msg.AppendLine(error);
            }
            else
            {
                msg.AppendLine("インストールが完了しました。");
                foreach (var product in InstalledProductList ?? new List<InstallProduct>()) msg.AppendLine(string.Format("{0} {1}", Config.ProductName(product.DataIdShape), product.text));
            }
            if (!string.IsNullOrEmpty(DebugMsg)) msg.AppendLine(DebugMsg);
            return msg.ToString();
        }
    }
}
