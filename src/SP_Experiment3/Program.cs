using System;
using System.Windows.Forms;
using Sol.State;

namespace SP_Experiment3
{
	/// <summary>
	/// The main class.
	/// </summary>
	static class Program
	{
      static Manager game;
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
         // The using block disposes the Manager once Run returns.
         using (Program.game = new Manager(true)) { 
            game.AddScene(new TestMain());

            game.Run();
         }
      }
	}
}
