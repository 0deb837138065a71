// Stands in for the Unity player's process: reads Player command lines from stdin (a reader thread queues them)
// while the main thread runs frames at about 60 per second and runs the commands between frames.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;

class Program{
	
	static int Main(){
		BlockingCollection<string> lines=new BlockingCollection<string>();
		Thread reader=new Thread(() => {
			string line;
			while((line=Console.In.ReadLine())!=null){
				lines.Add(line);
			}
			lines.CompleteAdding();
		});
		reader.IsBackground=true;
		Console.Error.WriteLine("Player commands: click SEL | hold SEL SECONDS | type SEL TEXT | back | wait SECONDS | screen | scroll PIXELS | quit  (SEL: #id or attr=value)");
		PlayerHost host=PlayerHost.Start();
		reader.Start();
		while(true){
			string line;
			while(lines.TryTake(out line)){
				if(line.Trim().ToLowerInvariant()=="quit"){
					return 0;
				}
				Console.Write(host.Command(line));
				Console.Out.Flush();
			}
			if(lines.IsCompleted){
				return 0;
			}
			host.Wait(1.0/60.0);
		}
	}
	
}
