/*
 * Defines the two outcomes a wizard can end with, and an argument object carrying that outcome
 * plus typed data, both fixed once by the constructor.
 */
namespace БК.Wizards
{
    /// <summary>
    /// Результат мастера
    /// </summary>
    public enum WizardResult
    {
        Finished,
        Canceled
    }

    public class WizardReturnEventArgs<T>
    {

        public WizardResult Result { get; private set; }
        public T Data { get; private set; }

        public WizardReturnEventArgs(WizardResult result, T data)
        {

            this.Result = result;
            this.Data = data;        
        }
    }
}
