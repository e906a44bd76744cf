/*
 * Tracks whether a bindable object changed after BeginEditMode: while EditMode is on, any property
 * notification sets Updated, and Persist clears both flags.
 */
using System.ComponentModel;

using Prism.Mvvm;

namespace Cyrotor.ViewModels
{
  public class PersistentObservableObject : BindableBase
  {
    private bool _Updated;

    public void BeginEditMode()
    {
      this.EditMode = true;
    }

    protected bool EditMode { get; set; }

    public bool Updated
    {
      get { 
        return _Updated; 
      }
      set {
        SetProperty(ref _Updated , value);
      }
    }

    public void SetUpdated()
    {
      if (this.EditMode)
        this.Updated = true;
    }

    public virtual void Persist()
    {
      this.EditMode = false;
      this.Updated = false;
    }


    protected override void OnPropertyChanged(PropertyChangedEventArgs args)
    {
      base.OnPropertyChanged(args);
      // Skipping "Updated" keeps that flag's own notification from re-entering this branch.
      if (EditMode && args.PropertyName != "Updated")
      {
        Updated = true;
      }
    }
  }
}
