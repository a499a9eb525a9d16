// The screen controller that UIElementGatingDisplay tells when its display ends.
public interface IGatingDisplayInterface
{
	void gateDisplayFinished();
}
