// Told by CameraZoomAnimation when a zoom ends.
public interface ICameraZoomAnimation
{
	void CameraZoomAnimationFinished();
}
