namespace PubMethod
{
    /// <summary>
    /// Settings the calling program may set. ToImg names its output folder
    /// "name_TASKNAME_ProductName" from them.
    /// </summary>
    public class GlobalVariable
    {
        public static bool bIsOverseas = false;
        public static string strTaskName = "toimg";
        public static string strProductName = "PubOperate";
    }
}
