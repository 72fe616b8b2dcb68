/*
 * Site-specific subclasses of the label, button and literal controls; they add no behaviour.
 */
namespace FTWebControl
{
    public class FTWebLabel : System.Web.UI.WebControls.Label
    {
    }

    public class FTWebButton : System.Web.UI.WebControls.Button
    {
    }

    public class FTWebLiteral : System.Web.UI.WebControls.Literal
    {
    }
}
