/*
 * Empty base class for PaymentScreenViewModel; it adds nothing to BaseViewModel.
 */
namespace TorteZa.ViewModels.PaymentPages
{
    public class PaymentsViewModel : BaseViewModel
    {
        public PaymentsViewModel()
        {
        }
    }
}
