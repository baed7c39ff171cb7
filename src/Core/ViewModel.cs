using DevExpress.Mvvm;

namespace DRATEREX.Core
{
    public abstract class ViewModel : BindableBase
    {
    }
}
