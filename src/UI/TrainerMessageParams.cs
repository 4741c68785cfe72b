/*
 * Carries the message text handed to the trainer message screen as its backstack parameter.
 */
namespace Assets.Scripts.UI
{
    public class TrainerMessageParams
    {
        public string Text;

        public TrainerMessageParams(string text)
        {
            Text = text;
        }
    }
}
