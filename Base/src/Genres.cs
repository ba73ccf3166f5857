using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Base
{
    public class Notify : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>A group of genres.</summary>
    public class TitleGenre : Notify
    {
        bool isOriginal;

        public string Title { get; set; }
        public List<Genre> GenreList { get; } = new List<Genre>();
        /// <summary>A genre of the book being edited lies in this group.</summary>
        public bool IsOriginal { get => isOriginal; set => Set(ref isOriginal, value); }

        public override string ToString() => Title;
    }

    public class Genre : Notify
    {
        bool isChecked, isOriginal, isLast;

        public string code { get; set; }
        public string Title { get; set; }
        /// <summary>The group of the genre.</summary>
        public TitleGenre title { get; set; }
        public bool IsChecked { get => isChecked; set => Set(ref isChecked, value); }
        public bool IsOriginal { get => isOriginal; set => Set(ref isOriginal, value); }
        public bool IsLast { get => isLast; set => Set(ref isLast, value); }

        public override string ToString() => Title;
    }

    /// <summary>
    /// The genre list, read from genres.txt that ships in this assembly: a line without ';' starts
    /// a group, a line "code;title" is a genre of it.
    /// </summary>
    public static class TitleGenres
    {
        static List<TitleGenre> list;
        static readonly Dictionary<string, Genre> byCode = new Dictionary<string, Genre>();
        static readonly Dictionary<string, Genre> byTitle = new Dictionary<string, Genre>();

        public static List<TitleGenre> GenresList { get { init(); return list; } }

        /// <summary>The genres by title.</summary>
        public static Dictionary<string, Genre> GenresDict { get { init(); return byTitle; } }

        public static void init()
        {
            lock (byCode)
            {
                if (list == null)
                    list = read();
            }
        }

        static List<TitleGenre> read()
        {
            var list = new List<TitleGenre>();
            using (var reader = new StreamReader(typeof(TitleGenres).Assembly.GetManifestResourceStream("genres.txt")))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var parts = line.Split(';');
                    if (parts.Length < 2)
                    {
                        if (line.Trim() != "")
                            list.Add(new TitleGenre { Title = line.Trim() });
                        continue;
                    }
                    var group = list.LastOrDefault();
                    var genre = new Genre { code = parts[0].Trim(), Title = parts[1].Trim(), title = group };
                    group?.GenreList.Add(genre);
                    byCode[genre.code] = genre;
                    byTitle[genre.Title] = genre;
                }
            }
            return list;
        }

        /// <summary>The genre of a code; a code not in the list becomes a genre titled by its code.</summary>
        public static Genre find(string code)
        {
            init();
            return byCode.TryGetValue(code, out var genre) ? genre : new Genre { code = code, Title = code };
        }
    }

    /// <summary>The genres of a line "code1:code2:".</summary>
    public class GenresCollection
    {
        public Genre[] array { get; }

        public GenresCollection(string line)
        {
            array = (line ?? "").Split(':').Select(c => c.Trim()).Where(c => c != "").Select(TitleGenres.find).ToArray();
        }

        public override string ToString() => string.Join(", ", array.Select(g => g.Title));
    }
}
