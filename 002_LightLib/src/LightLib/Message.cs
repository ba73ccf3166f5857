/*
 * Carries one request through the message bus. Senders fill action, data and parameters, and
 * listeners read them and write their answer into result. Setting Handled stops the router from
 * passing the message to further listeners.
 */
namespace LightLib
{
	public class Message
	{
		/// <summary>
		/// action is what the router and listeners act on. actionComm copies the command's
		/// configured action, which Execute also places into action.
		/// </summary>
		private actType _action;
		private actType _actionComm;
		private dataType _data;
		private dataType _wrapData;
		private LinkCommand _wrapComm;
		private dataType _ExeYes;
		private dataType _ExeNo;
		private object _param;
		private object _param1;
		private object _param2;
		private object _CommandParameter;
		private object _InternalParameter;
		private object _Owner;
		/// <summary>
		/// result is the value Dispatch returns. LinkCommand.CanExecute reads it as a bool and
		/// treats null as false.
		/// </summary>
		private object _result;
		private bool _IsChecked;
		private bool _Handled;

		public actType action { get => _action; set => _action = value; }

		public actType actionComm { get => _actionComm; set => _actionComm = value; }

		public dataType data { get => _data; set => _data = value; }

		public dataType wrapData { get => _wrapData; set => _wrapData = value; }

		public LinkCommand wrapComm { get => _wrapComm; set => _wrapComm = value; }

		public dataType ExeYes { get => _ExeYes; set => _ExeYes = value; }

		public dataType ExeNo { get => _ExeNo; set => _ExeNo = value; }

		public object param { get => _param; set => _param = value; }

		public object param1 { get => _param1; set => _param1 = value; }

		public object param2 { get => _param2; set => _param2 = value; }

		public object CommandParameter { get => _CommandParameter; set => _CommandParameter = value; }

		public object InternalParameter { get => _InternalParameter; set => _InternalParameter = value; }

		public object Owner { get => _Owner; set => _Owner = value; }

		public object result { get => _result; set => _result = value; }

		public bool IsChecked { get => _IsChecked; set => _IsChecked = value; }

		public bool Handled { get => _Handled; set => _Handled = value; }
	}
}
