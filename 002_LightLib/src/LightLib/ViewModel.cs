/*
 * Main view model that keeps screen state in step with messages from MessageRouter. The
 * constructor registers this object as a listener, creates the MainModel, collects the mode
 * commands by node name and tries to load saved JSON data from the temp folder. From then on,
 * MsgListener turns messages into property changes, such as settings mode, the selected book,
 * source and filter. It also sends follow-up mode messages and answers a settings-mode request.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using MessageBus;
using SettingsStore;

namespace LightLib
{
    public class ViewModel : INotifyPropertyChanged, ILinker
    {
        private MainModel _mainModel;
        private List<LinkCommand> _modesItems;
        private bool _isSetting;
        private BookItem _selectedBook;
        private string _selectedSource;
        private string _selectedFilter;
        private long _busyMemory;

        public event PropertyChangedEventHandler PropertyChanged;

        public MainModel mainModel
        {
            get { return _mainModel; }
            set { _mainModel = value; }
        }

        public List<LinkCommand> ModesItems
        {
            get { return _modesItems; }
            set { _modesItems = value; }
        }

        public ViewModel()
        {
            // Registration happens first, so this object can receive messages while the model is
            // built and loaded.
            MessageRouter.Register(this);
            mainModel = new MainModel();
            // Nodes are looked up through the static MainModel.instance. A name that is not found,
            // or is not a LinkCommand, leaves a null entry in the list, so the list always holds
            // six slots.
            ModesItems = new List<LinkCommand>()
            {
                MainModel.instance.FindNode("Works") as LinkCommand,
                MainModel.instance.FindNode("HistoryWorks") as LinkCommand,
                MainModel.instance.FindNode("FotoMode") as LinkCommand,
                MainModel.instance.FindNode("SourcesGroup") as LinkCommand,
                MainModel.instance.FindNode("FilesGroup") as LinkCommand,
                MainModel.instance.FindNode("SettingMode") as LinkCommand,
            };
            // Any exception from loading is caught so that construction still completes, and the
            // view model then starts without that data.
            try
            {
                MainModel.LoadJsonData(AppSettings.GetTempFolder(), startLib: true);
            }
            catch (Exception)
            {
            }
        }

        public bool IsSetting
        {
            get { return _isSetting; }
            set
            {
                SetProperty(ref _isSetting, value, nameof(IsSetting));
            }
        }

        public BookItem selectedBook
        {
            get { return _selectedBook; }
            set
            {
                SetProperty(ref _selectedBook, value, nameof(selectedBook));
            }
        }

        public string selectedSource
        {
            get { return _selectedSource; }
            set
            {
                _selectedSource = value;
                SetProperty(nameof(selectedSource));
            }
        }

        public string selectedFilter
        {
            get { return _selectedFilter; }
            set
            {
                _selectedFilter = value;
                SetProperty(nameof(selectedFilter));
            }
        }

        public long BusyMemory
        {
            get { return _busyMemory; }
            set
            {
                SetProperty(ref _busyMemory, value, nameof(BusyMemory));
            }
        }

        /// <summary>
        /// Returns true only when the value changed and a listener was notified. Example: changing
        /// BusyMemory from 0 to 5 with no subscriber still stores 5 but returns false. An equal
        /// value leaves the field alone and returns false.
        /// </summary>
        public bool SetProperty<T>(ref T field, T value, string propName)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
                }
                else
                {
                    return false;
                }

                return true;
            }
            return false;
        }
        /// <summary>
        /// Raises the event with no equality check, so selectedSource and selectedFilter notify on
        /// every assignment, even when the value is the same.
        /// </summary>
        protected void SetProperty(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public void QueryModel(actType act, dataType data, params object[] param)
        {

        }

        public void MsgListener(Message msg)
        {
            switch (msg.action)
            {
                case actType.settingOpen:
                    // The flag is set before the mode message goes out, so a Request for
                    // SettingMode sent during that handling already gets true.
                    IsSetting = true;
                    MessageRouter.SendMessage(actType.Modes, dataType.SettingMode, true, null, null);
                    break;
                case actType.settingCompleted:
                    IsSetting = false;
                    MessageRouter.SendMessage(actType.Modes, dataType.LibraryMode, true, null, null);
                    break;
                case actType.selected:
                    if (msg.data == dataType.Book)
                    {
                        selectedBook = msg.param as BookItem;
                        // The command runs only after selectedBook is stored, so the command sees
                        // the new book.
                        MainModel.instance.CommandExecute("commandShowNextChapter");
                    }
                    break;

                case actType.load:
                    // For source, favorite and filter loads, param must be a BaseData, because
                    // Caption is read without a null check.
                    var data = msg.param as BaseData;
                    switch (msg.data)
                    {
                        case dataType.sourceData:
                        case dataType.favoriteData:
                            selectedSource = data.Caption;
                            break;

                        case dataType.filterData:
                            selectedFilter = data.Caption;
                            break;
                    }
                    break;
                case actType.unload:
                    data = msg.param as BaseData;
                    switch (msg.data)
                    {
                        case dataType.sourceData:
                        case dataType.favoriteData:
                            // A cleared source becomes an empty string while a cleared filter
                            // becomes null. Bindings and checks that compare these values must
                            // handle both forms.
                            selectedSource = "";
                            break;

                        case dataType.filterData:
                            selectedFilter = null;
                            break;
                    }
                    break;
                case actType.Request:
                    if (msg.data == dataType.SettingMode)
                    {
                        // Answers in place: the sender reads result after the send returns, and
                        // Handled marks that the request has been dealt with.
                        msg.result = IsSetting;
                        msg.Handled = true;
                    }
                    break;
                case actType.open:

                    break;
            }
        }
    }
}
