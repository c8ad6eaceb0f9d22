namespace FenvoVex
{
    using Android.Runtime;

    
    public class Resource : global::_Microsoft.Android.Resource.Designer.ResourceConstant
    {
    }
}
