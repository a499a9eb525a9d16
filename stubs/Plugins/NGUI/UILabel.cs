// Replacement of NGUI: UILabel.
public class UILabel : UIWidget
{
	public string text = "";
}
