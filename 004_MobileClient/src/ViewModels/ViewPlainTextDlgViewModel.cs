using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MobileClient.ViewModels
{
    /// <summary>
    /// Lines of text shown one to a row.
    /// </summary>
    public class ViewPlainTextDlgViewModel
    {
        public LogLines LogItems { get; } = new LogLines();
    }

    /// <summary>
    /// Lines a list shows; lines added later show too.
    /// </summary>
    public class LogLines : ObservableCollection<string>
    {
        public void AddRange(IEnumerable<string> lines)
        {
            foreach (var line in lines)
            {
                Add(line);
            }
        }
    }
}
