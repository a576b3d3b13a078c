// Stand-in for Windows' LogicalDisk performance counters, which Mono does not have. It makes the
// category in this process, keeps "Disk Transfers/sec" \ "_Total" fed from /proc/diskstats, and
// runs the program named by its first argument in a new AppDomain of this process, where the
// counter can be seen.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Velsavex.DiskMeter.Stubs {
	class LogicalDisk {
		[STAThread]
		static int Main(string[] args) {
			CounterCreationDataCollection counters = new CounterCreationDataCollection();
			counters.Add(new CounterCreationData("Disk Transfers/sec", "", PerformanceCounterType.RateOfCountsPerSecond64));
			PerformanceCounterCategory.Create("LogicalDisk", "", PerformanceCounterCategoryType.MultiInstance, counters);
			PerformanceCounter total = new PerformanceCounter("LogicalDisk", "Disk Transfers/sec", "_Total", false);

			// Sampled every 100 ms, the form's timer interval.
			Thread sampler = new Thread(delegate() {
				while (true) {
					total.RawValue = Transfers();
					Thread.Sleep(100);
				}
			});
			sampler.IsBackground = true;
			sampler.Start();

			// The program's own folder and configuration, so that its product name, version and
			// registry key are its own.
			string program = Path.GetFullPath(args[0]);
			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationBase = Path.GetDirectoryName(program);
			setup.ConfigurationFile = program + ".config";
			AppDomain domain = AppDomain.CreateDomain(Path.GetFileName(program), null, setup);
			int code = domain.ExecuteAssembly(program);
			// Mono writes the registry to disk when the domain that wrote it unloads.
			AppDomain.Unload(domain);
			return code;
		}

		// Reads plus writes completed on the whole disks, those that /sys/block names.
		static long Transfers() {
			long sum = 0;
			foreach (string line in File.ReadAllLines("/proc/diskstats")) {
				string[] fields = line.Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);
				if (Directory.Exists("/sys/block/" + fields[2])) {
					sum += long.Parse(fields[3]) + long.Parse(fields[7]);
				}
			}
			return sum;
		}
	}
}
