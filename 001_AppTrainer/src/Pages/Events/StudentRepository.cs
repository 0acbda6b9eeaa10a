/*
 * Loads the students from DataUiManager into an observable collection for binding, adding each
 * one's Clone() result and ordering them by StudentName.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using Xamarin.Forms;

using AppTrainer.VOs;
using AppTrainer.DataController;
using AppTrainer.Tools;

namespace AppTrainer.Pages.Events
{
    public class StudentRepository: INotifyPropertyChanged
    {
        #region variables

        #endregion
        #region properties

        #endregion
        #region events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
        #region constructor
        public ObservableCollection<Student> Students { get; set; }
        

        public StudentRepository()
        {
            Students = new ObservableCollection<Student>();
            // ToList() takes a snapshot of the manager's students before the loop adds anything.
            foreach (Student student in DataUiManager.Instance.Students().ToList())
            {
                Student copy = student.Clone();
                Students.Add(copy);
            }
            // Replaces the collection with a new one sorted by StudentName; items added later are
            // not kept in order.
            Students = new ObservableCollection<Student>((Students.OrderBy(x => x.StudentName)).ToList());
        }
        #endregion

        #region methods

        #endregion
    }
}
