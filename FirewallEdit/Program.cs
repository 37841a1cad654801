/*
 * Takes a rule name and an application path from the arguments, and calls SetRule only when
 * IsRuleExist reports no matching rule.
 */
using System;

namespace BELTEDOR.FirewallEdit
{
    class Program
    {
        static void Main(string[] args)
        {
            // Fewer than two arguments ends the program with no output.
            if(args.Length < 2) return;
            string name = args[0];
            string path = args[1];
            // Rejoins extra arguments with single spaces, so an unquoted path that was split at
            // its spaces is rebuilt.
            for(int i = 2;i<args.Length;i++)
            {
                path = path + " " + args[i];
            }
            Console.WriteLine(string.Format("FirewallEdit adds rule in windows firewall.\nName = {0}\nApplication = {1}",name,path));
            if(!OPPD_IO.FirewallEdit.IsRuleExist(name, path))
            {
                Console.WriteLine(string.Format("{0} does not exist in rules.  adding...",name));
                OPPD_IO.FirewallEdit.SetRule(name, path);
            }

            Console.WriteLine("Finish executing.  Press any key...");
            Console.ReadKey();
        }
    }
}
