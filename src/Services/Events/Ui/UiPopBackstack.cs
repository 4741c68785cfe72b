/*
 * Reports a backstack pop with the current depth and an untyped Result that receivers must cast
 * themselves.
 */
namespace Assets.Scripts.Services.Events.Ui
{
    public class UiPopBackstack
    {
        public UiPopBackstack(int currentDepth, object result)
        {
            CurrentDepth = currentDepth;
            Result = result;
        }

        public int CurrentDepth { get; }
        public object Result { get; }
    }
}
