// Stand-in for HSPET, the host application that Updatedemo stops and restarts; not the real program.
// Each start appends "started" to HSPET.log in the working folder, then it waits until it is killed.
System.IO.File.AppendAllText("HSPET.log", "started\n");
System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
