using GalaSoft.MvvmLight;

namespace BELTEDOR.Oppd30eUtility.ViewModel
{
    /// <summary>
    /// ネットワーク追加画面のビューモデル(ViewModelLocatorのAddNet)
    /// </summary>
    public class AddNetworkViewModel : ViewModelBase
    {
    }
}
