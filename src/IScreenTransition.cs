// A screen's in/out transition; callback is the method sent to the screen when it ends.
public interface IScreenTransition
{
	void Play(bool forward, string callback);
	void PlayInstant(bool forward);
}
