using Base;

namespace LightLib
{
    public partial interface ILinker
    {
        /// <summary>Sets up a reader from its book data; true when it can show the book. A listener that is no reader declines.</summary>
        bool MsgConstructor(ReaderInfo info) => false;
    }
}
