/*
 * Holds display text for binding; each set of Text stores the value and raises PropertyChanged for
 * Text so bound views refresh.
 */
using System.ComponentModel;

namespace InsMan.Cmn
{
    /// <summary>
    /// 画面にバインドする表示テキスト
    /// </summary>
    public class LabelData : INotifyPropertyChanged
    {
        private string text;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 表示テキスト
        /// </summary>
        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                // Fires even when the new value equals the old one.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Text)));
            }
        }
    }
}
