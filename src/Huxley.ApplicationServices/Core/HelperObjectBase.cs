using System;
using System.ComponentModel;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Core
{
    /// <summary>
    /// The base of the screens' helper objects (spend money, receive money, ...): a flat object the screen edits field by field,
    /// telling its listeners of each field that changed.
    /// </summary>
    [Serializable]
    public abstract class HelperObjectBase : IHelperObjectBase, INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChangedEvent(object sender, PropertyChangedEventArgs e)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(sender, e);
            }
        }
    }
}
