using System.Threading;
using System.Windows;

namespace SOLRELIO.Common
{
    /// <summary>
    /// An entry a window adds to its system menu: Header is the text, Id the command id (given
    /// out once per item, from 1000 up).
    /// </summary>
    public class SystemMenuItem : Freezable
    {
        private static int _LastId = 999;

        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string), typeof(SystemMenuItem));

        public SystemMenuItem()
        {
            Id = Interlocked.Increment(ref _LastId);
        }

        public int Id { get; private set; }

        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new SystemMenuItem();
        }
    }
}
