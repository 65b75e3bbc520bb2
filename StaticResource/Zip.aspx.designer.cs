namespace StaticResource
{
    public partial class Zip
    {
        protected global::System.Web.UI.WebControls.Literal litTree;
    }
}
