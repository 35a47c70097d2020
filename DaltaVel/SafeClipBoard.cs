/*
 * Sets clipboard text on a new STA thread, as the Windows clipboard requires; any failure is
 * ignored, and the call does not wait.
 */
using System.Threading;
using System.Windows.Forms;

namespace DaltaVel
{
    public class SafeClipBoard
    {
       public static void SetText(string text)
        {
            Thread thread= new Thread(new ThreadStart(()=>{
                    try{
                           Clipboard.SetText(text);}catch{} 

            }));
            thread.SetApartmentState(ApartmentState.STA);

            thread.Start(); 
        }
    }
}
