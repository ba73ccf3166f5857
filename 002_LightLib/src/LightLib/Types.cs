using System;
using System.Reflection;

namespace LightLib
{
    /// <summary>
    /// The actions a Message carries (Message.action / actionComm).
    /// </summary>
    public enum actType
    {
        none,
        Execute,
        CanExecute,
        Modes,
        Request,
        selected,
        load,
        unload,
        settingOpen,
        settingCompleted,
        KeyPress,
        selectedMarker,
        properties,
        Checked,
        open,
        init,
        ShowRecord,
        MenuList,
        addnew,
        FileShow,
        remove,
        Update,
        UnSet,
        ShowViewer,
        Activate
    }

    /// <summary>
    /// A receiver registered in MessageBus.MessageRouter.
    /// </summary>
    public partial interface ILinker
    {
        void MsgListener(Message msg);
    }

    /// <summary>
    /// The owner an item tree asks for what it lacks (history, new rows, removals).
    /// </summary>
    public interface IModelAction
    {
        object QueryModel(actType act, dataType data, params object[] param);
    }

    /// <summary>
    /// How a marker (a source, favourite or filter panel) shows its caption.
    /// </summary>
    public enum MarkerStatus
    {
        none,
        active,
        selected,
        edit,
        view
    }

    public static class LightTextbox
    {
        /// <summary>
        /// Null-safe text of a value.
        /// </summary>
        public static string f(this object o)
        {
            return o?.ToString();
        }
    }
}

// Stands in for the program's hidden string data, which the repository doesn't hold: nothing is
// decoded; each number gives a stable placeholder built from it.
namespace StringDecoder
{
    /// <summary>
    /// The program's string table: each number gives "s" and the number in hex (usable as an XML
    /// name), so that equal numbers give equal strings.
    /// </summary>
    public static class StringTable
    {
        public static string Get(int id)
        {
            return "s" + ((uint)id).ToString("x8");
        }

        public static string Decode(int id) => Get(id);

        public static string eeVlRkjkjF(int id) => Get(id);
    }
}

namespace LightLib
{
    /// <summary>
    /// Loader of assemblies embedded as resources; nothing is embedded, so it finds none.
    /// </summary>
    public static class ResourceHandler
    {
        public static Assembly LoadAssemblyFromResources(string name)
        {
            return null;
        }
    }
}
