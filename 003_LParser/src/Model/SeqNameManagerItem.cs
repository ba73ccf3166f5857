/*
 * Holds one series row for a priority manager: its name item, its book count and its position in
 * the list, with change notifications for the position and the changed flag.
 */
namespace LParser.Model
{
    internal class SeqNameManagerItem : BaseNotify
    {
        /// <summary>
        /// элемент серии
        /// </summary>
        FSeqNameItem _nameitem;
        /// <summary>
        /// Unlike index, setting nameitem or books raises no notification.
        /// </summary>
        public FSeqNameItem nameitem { get => _nameitem; set => _nameitem = value; }

        /// <summary>
        /// количество книг в серии
        /// </summary>
        int _books;
        public int books { get => _books; set => _books = value; }

        int _index;
        bool isindexchanged;

        /// <summary>
        /// позиция серии в списке приоритетов
        /// </summary>
        public int index
        {
            get => _index;
            set
            {
                // Notifies only on a real change, so assigning the same position raises nothing;
                // IsIndexChanged, by contrast, notifies on every set.
                if (_index != value)
                {
                    _index = value;
                    SetProperty(nameof(index));
                }
            }
        }

        public bool IsIndexChanged
        {
            get => isindexchanged;
            set
            {
                isindexchanged = value;
                SetProperty(nameof(IsIndexChanged));
            }
        }
    }
}
