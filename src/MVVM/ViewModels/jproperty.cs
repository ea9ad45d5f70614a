/*
 * Stores the two strings passed to its constructor in private fields and exposes neither.
 */
namespace Monitor_Mobile.MVVM.ViewModels
{
    class jproperty
    {
        private string v1;
        private string v2;

        public jproperty(string v1, string v2)
        {
            this.v1 = v1;
            this.v2 = v2;
        }
    }
}
