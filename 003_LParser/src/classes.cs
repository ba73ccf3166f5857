/*
 * Provides WPF binding helpers: cached one-way value converters, a background poll of the Windows
 * internet connection state, and a delegate-backed command. Each converter property builds its
 * converter on first access and returns that same instance afterwards, looked up by property name
 * in a shared dictionary. The network poller runs only after Start and raises OnInternet only when
 * the state changes. Close must come after Start, because the timer exists only once Start has
 * run.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows;
using System.Net.NetworkInformation;
using System.Threading;

namespace LParser
{
    internal static class Convert
    {
        static Convert()
        {
            convDict = new Dictionary<string, IValueConverter>();
        }
        /// <summary>
        /// Cache shared by both getconv overloads, keyed by the property name passed through
        /// nameof.
        /// </summary>
        static Dictionary<string,IValueConverter> convDict;
        public static IValueConverter NullToFalse { 
			get { 
				return getconv(nameof(NullToFalse), delegate(object value){ return value != null; }); }}
        public static IValueConverter ZeroToFalse { 
			get { 
				// The value must be a boxed int; any other type throws InvalidCastException during
				// binding.
				return getconv(nameof(ZeroToFalse), delegate(object value){ return (int)value != 0; }); }}
        public static IValueConverter NotFalse { 
			get { 
				return getconv(nameof(NotFalse), delegate(object value){ return !(bool)value; }); }}
        public static IValueConverter Index { 
			get { 
				// Turns a zero-based index into a one-based display number, e.g. 0 becomes 1.
				return getconv(nameof(Index), delegate(object value){ return (int)value + 1; }); }}
        public static IValueConverter FalseToHidden { 
			get { 
				return getconv(nameof(FalseToHidden), delegate(object value){ return (bool)value ? Visibility.Visible : Visibility.Hidden; }); }}
        public static IValueConverter FalseToCollapsed { 
			get { 
				return getconv(nameof(FalseToCollapsed), delegate(object value){ return (bool)value ? Visibility.Visible : Visibility.Collapsed; }); }}
        public static IValueConverter TrueToCollapsed { 
			get { 
				return getconv(nameof(TrueToCollapsed), delegate(object value){ return !(bool)value ? Visibility.Visible : Visibility.Collapsed; }); }}
        public static IValueConverter ZeroToCollapsed { 
			get { 
				return getconv(nameof(ZeroToCollapsed), delegate(object value){ return (int)value == 0 ? Visibility.Collapsed : Visibility.Visible; }); }}
        public static IValueConverter ToLongDate { 
			get { 
				return getconv(nameof(ToLongDate), delegate(object value){ 
                    DateTime dat;
                    // A null value gives a null string, TryParse fails and the result is an empty
                    // string.
                    if(DateTime.TryParse(value?.ToString(), out dat))
                        return dat.ToLongDateString();
                    return "";
	            }); }}
        public static IValueConverter IntToDate { 
			get { 
				return getconv(nameof(IntToDate),typeof(IntToDateConverter)); }}
        public static IValueConverter SizeToString { 
			get { 
				return getconv(nameof(SizeToString), delegate(object value)
					{
						// The value must be a boxed long. Thresholds are strict, so exactly
						// 1048576 shows as "1024.00 kB". Example: 1536 is under both thresholds,
						// 1536/1024 = 1.5, giving "1.50 kB".
						long n =(long)value;
						double res;
						string unit;
						if(n==0)return"";
						else if(n > 1073741824) { res=n/1073741824.0; unit=" GB"; }
						else if(n > 1048576) { res=n/1048576.0; unit=" MB"; }
						else { res=n/1024.0; unit=" kB"; }
						return (res.ToString("f2").Trim()+ unit);
					}); }}
        /// <summary>
        /// Unlike the other properties, this one is not cached: each access returns a new
        /// pass-through converter.
        /// </summary>
        public static IValueConverter Test { 
			get { 
				return new converter(delegate(object value){ return value; }); }}
		public class converter:IValueConverter
		{
			Func<object,object> func;
			public converter(Func<object,object> func){this.func=func;}
	        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture){ return func?.Invoke(value); }
	        /// <summary>
	        /// These converters work one way only: any value sent back through a two-way binding
	        /// becomes null.
	        /// </summary>
	        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) { return null; }
		}
        static IValueConverter getconv(string name,Func<object,object> func)
        {
            IValueConverter conv;
            // The first delegate registered under a key is kept and later ones are ignored.
            if (!convDict.TryGetValue(name, out conv))
            {
                conv = new converter(func);
                convDict.Add(name, conv);
            }
            return conv;
        }
        static IValueConverter getconv(string name,Type type)
        {
            IValueConverter conv;
            if (!convDict.TryGetValue(name, out conv))
            {
                // The type is created once with its parameterless constructor and reused on every
                // later access.
                conv = Activator.CreateInstance(type) as IValueConverter;
                convDict.Add(name, conv);
            }
            return conv;
        }

        public class IntToDateConverter:IValueConverter
        {
            /// <summary>
            /// Null passes through unchanged. Any other value must be a boxed int.
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) { return (value==null)?null:LParser.sys.IntToDate((int)value); }
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) { return LParser.sys.DateToInt(value?.ToString()); }

	    }
	} // end of convertors

    internal static class network
    {
        static Timer timer;
        /// <summary>
        /// Null until the first poll, so the first poll always counts as a change and fires
        /// OnInternet.
        /// </summary>
        public static Nullable<bool> IsConnected;
        public static Action<bool> OnInternet;
        [System.Runtime.InteropServices.DllImport("wininet.dll")]
        private extern static bool InternetGetConnectedState(out int Description, int ReservedValue);
        public static bool HasInternet()
        {
            int desc;
            return InternetGetConnectedState(out desc, 0);
        }
        public static void Start()
        {
            // The timer's first tick, due at 0 ms, runs on a thread-pool thread. The direct call
            // below makes IsConnected set before Start returns.
            timer = new Timer(onTimer, null, 0, 500);
            onTimer(null);
        }
        private static void onTimer(object state)
        {
            bool st = HasInternet();
            if (st != IsConnected)
            {
                IsConnected = st;
                if (OnInternet == null) return;
                // Handlers can run on a thread-pool thread, so UI work inside them needs to be
                // marshalled to the dispatcher.
                OnInternet(IsConnected.Value);
            }
        }
        public static void Close()
        {
            timer.Dispose();
        }

	}
	public class RelayCommand:ICommand // Generic Command Type
	{
	    Action<object> exe;
	    Func<object,bool> can;
	    public RelayCommand(Action<object> e,Func<object,bool> c) { exe=e;can=c; }
	    /// <summary>
	    /// A null condition makes the command always executable.
	    /// </summary>
	    public RelayCommand(Action e,Func<bool> c ) { exe=(param)=>e();can=(param)=>c==null? true : c(); }
	    public event EventHandler CanExecuteChanged { 
	        // Subscriptions are forwarded to CommandManager, so WPF re-queries CanExecute after
	        // its own input events, without a manual raise.
	        add { CommandManager.RequerySuggested += value; }
	        remove { CommandManager.RequerySuggested -= value; }
	    }
	    public bool CanExecute(object parameter)
	    {
	        return can==null ? true : can(parameter);
	    }
	    public void Execute(object parameter) {
		        exe?.Invoke(parameter);
		    }
	}
}
