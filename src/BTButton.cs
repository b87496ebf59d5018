/// <summary>
/// The game's menu button: an EZ GUI button, with its pad neighbours in PadLRUD.
/// </summary>
public class BTButton : UIButton
{
}
