/*
 * Contract for a screen that can be shown, hidden, given a parameter and named by scene.
 */
namespace Assets.Scripts.Interfaces
{
    public interface IScreen
    {
        void Show();
        void Hide();
        void SetParameter(object parameter);
        string SceneName { get; }
    }
}
