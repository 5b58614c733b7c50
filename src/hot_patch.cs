using System.Windows.Forms;

class hot_patch
{
    
}
