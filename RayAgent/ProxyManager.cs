/*
 * Creates one UtilsProxy and one TreeTipProxy before either field is first read and shares them
 * through static fields; the constructor adds nothing.
 */
using System.Windows;
using System.Windows.Interop;


namespace RayAgent
{
    public class ProxyManager
    {
        public static UtilsProxy UtilsProxy = new UtilsProxy();

        public static TreeTipProxy TreeTipProxy = new TreeTipProxy();

        public ProxyManager()
        {
        }
    }
}
