/*
 * Starts the installer: a window whose buttons install the bundled scheme and restore the backup,
 * over the registry store and the GuangBiaoMiao folder under local application data.
 */
using System;
using System.IO;
using System.Windows.Forms;
namespace GuangBiaoMiao
{
internal static class Program
{
    [STAThread]
    private static void Main()
    {
        // The installation gets the registry store and a GuangBiaoMiao folder under local
        // application data; the Create option only ensures that the local application data folder
        // itself exists.
        Installation installation=new Installation(new RegistryCursorStore(),Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,Environment.SpecialFolderOption.Create),"GuangBiaoMiao"));
        Form form=new Form{Text="光标方案安装器",Width=260,Height=110};
        Button install=new Button{Text="安装",Left=20,Top=20},restore=new Button{Text="恢复",Left=130,Top=20};
        // Every button goes through run: a null result shows nothing, a string is shown, and any
        // exception shows its message instead of ending the program; afterwards restore is enabled
        // only while installation.Available is true.
        Action<Func<string>> run=action=>{
            try{
                string message=action();
                if(message!=null)MessageBox.Show(message,form.Text);
            }
            catch(Exception error){MessageBox.Show(error.Message,form.Text);}
            restore.Enabled=installation.Available;
        };
        // Each click builds a new Scheme, so the embedded cursor files are read again; true means
        // settings changed, false means the scheme was already in use.
        install.Click+=(sender,e)=>run(()=>installation.Install(new Scheme())?"光标方案已安装。":"光标方案已在使用中。");
        restore.Click+=(sender,e)=>run(()=>{
            // The names come from RestoreNames before anything changes; answering No returns null,
            // so run shows no message but still refreshes the button state.
            if(MessageBox.Show("将恢复以下光标设置：\n"+string.Join("\n",installation.RestoreNames())+"\n是否继续？",form.Text,MessageBoxButtons.YesNo)!=DialogResult.Yes)
                return null;
            return installation.Restore()?"已恢复之前的光标设置。":"当前设置已与备份相同。";
        });
        form.Controls.Add(install);
        form.Controls.Add(restore);
        // Sets the same starting state that run sets after each click.
        restore.Enabled=installation.Available;
        Application.Run(form);
    }
}
}
