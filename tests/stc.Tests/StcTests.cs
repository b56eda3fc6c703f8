/*
 * Drives stc in process through CLIApp.Create, with a logger and the redirected console both
 * writing into one StringWriter. Only the start test runs the built stc.dll as a child process.
 * Each test writes its sources under a fresh temp folder with Source, runs Compile or Stc, and
 * reads the written packages with Entry. Output accumulates across calls within a test, so later
 * asserts also see earlier runs' messages. xUnit builds a new instance per test, so each test gets
 * its own folder and writer, and Dispose deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using Microsoft.Extensions.Logging;
using Xunit;

namespace AX.ST.Compiler.CLI.Tests
{
	/// <summary>Runs stc behind its expiry check, as the program joins it; CLIApp.PluginContext is static, so one class runs them in turn.</summary>
	public sealed class StcTests : IDisposable
	{
		/// <summary>
		/// Program declares a Counter, so it compiles only when Counter comes from another input or
		/// a library. Counter assigns its output, so it raises no warning.
		/// </summary>
		private const string Program = "PROGRAM Main\nVAR\n  fb : Counter;\nEND_VAR\nfb();\nEND_PROGRAM\n";
		private const string Counter = "FUNCTION_BLOCK Counter\nVAR_OUTPUT\n  n : INT;\nEND_VAR\nn := n + 1;\nEND_FUNCTION_BLOCK\n";

		private readonly string dir = Directory.CreateTempSubdirectory("stc-tests").FullName;
		private readonly StringWriter output = new StringWriter();

		public StcTests()
		{
			// Points the plugin lookup at the test output folder, where Stub.CLI.BackendPlugin.dll
			// lies. The console redirection is process-wide, so anything stc prints directly also
			// lands in output.
			Environment.SetEnvironmentVariable("STC_PLUGIN_DIR", AppContext.BaseDirectory);
			Console.SetOut(output);
			Console.SetError(output);
		}

		public void Dispose() => Directory.Delete(dir, true);

		[Fact]
		public void StartPrintsBannerAndExpiryAndExits()
		{
			// Runs the built program as its own process rather than through CLIApp.Create, so the
			// exit code and the two streams come from its real entry point.
			var start = new ProcessStartInfo("dotnet", new[] { Path.Combine(AppContext.BaseDirectory, "stc.dll"), "-i", dir })
			{
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			using var process = Process.Start(start)!;
			var stdout = process.StandardOutput.ReadToEnd();
			var stderr = process.StandardError.ReadToEnd();
			process.WaitForExit();

			Assert.Contains("AX Structured Text (ST) compiler V2.4.4.1912.", stdout);
			Assert.Contains("The usage period for this package has expired. Please install a newer version.", stderr);
			Assert.NotEqual(0, process.ExitCode);
		}

		[Fact]
		public void CompilesAnAppFromTwoInputFolders()
		{
			// The second -i adds another input folder to the one Compile passes. With no
			// --compile-to, the package is out/default.app, and the image lists Main before
			// Counter, following the order of the inputs.
			Assert.Equal(0, Compile(Source("a", "main.st", Program), "-i", Source("b", "counter.st", Counter)));

			Assert.Contains("Compile finished with 0 error(s).", output.ToString());
			Assert.Contains("\"Name\":\"Counter\"", Entry("out/default.app", "symbols.json"));
			Assert.Equal("app\nPROGRAM Main(fb : Counter)\nFUNCTION_BLOCK Counter(n : INT)\n", Entry("out/default.app", "plc/image.txt"));
		}

		[Fact]
		public void ReportsErrorsWithTheirPlaces()
		{
			Source("src", "dup.st", "FUNCTION_BLOCK A\nEND_FUNCTION_BLOCK\n  FUNCTION_BLOCK A\nEND_FUNCTION_BLOCK\n");
			var src = Source("src", "main.st", "// main\n\nPROGRAM Main\nVAR\n  x : INT;\nEND_VAR\n");

			// The result 2 equals the two errors: the duplicate POU and main.st's missing
			// END_PROGRAM.
			Assert.Equal(2, Compile(src));
			var log = output.ToString();
			Assert.Contains($"[Error]: {src}/dup.st:3:3 POU 'A' is declared twice\nSee:\n    {src}/dup.st:1:1 ", log);
			Assert.Contains($"[Error]: {src}/main.st:3:1 PROGRAM Main has no END_PROGRAM", log);
		}

		/// <summary>
		/// Each source yields exactly one error. "a INT" lacks its colon, and "a, A" collide
		/// because names compare without case.
		/// </summary>
		[Theory]
		[InlineData("if x THEN", "unexpected 'if'")]
		[InlineData("PROGRAM P VAR a INT; b : BOOL; END_VAR a := b; END_PROGRAM", "malformed declaration in VAR")]
		[InlineData("PROGRAM P VAR a, A : BOOL; END_VAR END_PROGRAM", "variable 'A' is declared twice")]
		[InlineData("FUNCTION F : Result END_FUNCTION", "unknown return type 'Result'")]
		public void RefusesMalformedSources(string source, string error)
		{
			Assert.Equal(1, Compile(Source("src", "main.st", source)));
			Assert.Contains(error, output.ToString());
		}

		[Fact]
		public void ReadsDeclarationsInAnyCase()
		{
			const string source = "function_block Fb (* TODO: more *)\n var_input CONSTANT s : STRING[20] := 'a;b'; t : TIME := T#5s; END_VAR\n" +
				"VAR_IN_OUT v : ARRAY[1..3] OF INT; END_VAR\n VAR_TEMP r : R_TRIG; END_VAR\nend_function_block\n";

			Assert.Equal(0, Compile(Source("src", "main.st", source)));
			Assert.Contains($"[Info]: {dir}/src/main.st:1:22 open TODO", output.ToString());
			Assert.Contains("(s : STRING, t : TIME, v : INT, r : R_TRIG)", Entry("out/default.app", "plc/image.txt"));
		}

		[Theory]
		[InlineData("app:X", "must contain exactly two `:`")]
		[InlineData("exe:X:1.0.0", "invalid output type 'exe'")]
		[InlineData("app:X:1.x", "invalid semantic version: 1.x")]
		[InlineData("app:a/b:1.0.0", "invalid character '/'")]
		public void RefusesABadCompileTo(string compileTo, string error)
		{
			// Refused options give int.MaxValue rather than an error count.
			Assert.Equal(int.MaxValue, Compile(Source("src", "main.st", Program), "--compile-to", compileTo));
			Assert.Contains(error, output.ToString());
		}

		[Fact]
		public void CompilesAgainstALibrary()
		{
			var libSource = Source("lib", "counter.st", Counter.Replace("Counter", "UtilFb"));
			// --compile-to lib:Util:1.0.0 names the package, so it is written as lib-out/Util.lib.
			Stc("-i", libSource, "-t", "plc", "-o", Path.Combine(dir, "lib-out"), "--compile-to", "lib:Util:1.0.0");
			var lib = Path.Combine(dir, "lib-out", "Util.lib");
			// lib is an absolute path, and Path.Combine in Entry then returns it unchanged.
			Assert.Contains("\"Kind\":\"lib\"", Entry(lib, "symbols.json"));
			var app = Source("app", "main.st", Program.Replace("Counter", "UtilFb"));

			Assert.Equal(0, Compile(app, "--lib", lib));
			// Convert.ToHexString gives uppercase hex of the SHA-256, the same form the image's
			// library line uses.
			var checksum = Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(lib)));
			Assert.Contains($"library Util {checksum}", Entry("out/default.app", "plc/image.txt"));

			// Without --lib, UtilFb is unknown, which gives exactly one error.
			Assert.Equal(1, Compile(app));
			Assert.Contains("unknown type 'UtilFb' of variable 'fb'", output.ToString());

			Assert.NotEqual(0, Compile(app, "--lib", Path.Combine(app, "main.st")));
			Assert.Contains("Unsupported package format: .st", output.ToString());
		}

		[Fact]
		public void WarnsAndHintsOnlyWhenAsked()
		{
			// Removing the body leaves n never assigned and never used, and F never assigns its
			// return value. That gives two warnings and one hint, but only with the flags.
			var src = Source("src", "main.st", Counter.Replace("n := n + 1;", "") + "FUNCTION F : INT\nEND_FUNCTION\n");

			Assert.Equal(0, Compile(src));
			Assert.DoesNotContain("[Warn]", output.ToString());
			Assert.DoesNotContain("[Hint]", output.ToString());

			Assert.Equal(0, Compile(src, "-fwarn-output-not-assigned", "-fhints"));
			var log = output.ToString();
			Assert.Contains($"[Warn]: {src}/main.st:3:3 output 'n' is never assigned", log);
			Assert.Contains($"[Warn]: {src}/main.st:7:1 return value of FUNCTION F is never assigned", log);
			Assert.Contains($"[Hint]: {src}/main.st:3:3 variable 'n' is never used", log);
		}

		[Fact]
		public void LoadsTheTargetsOfThePlugin()
		{
			// The variable is set only while Create runs, which is when the plugin is loaded and
			// logged. Setting it to null removes it again.
			Environment.SetEnvironmentVariable("LOG_STC_PLUGIN_LOAD", "1");
			var app = CLIApp.Create(null, null, null, () => true);
			Environment.SetEnvironmentVariable("LOG_STC_PLUGIN_LOAD", null);
			app.Execute("--help");
			Assert.Contains(Path.Combine(AppContext.BaseDirectory, "Stub.CLI.BackendPlugin.dll"), output.ToString());
			Assert.Contains("Supported values: plc, host", output.ToString());

			// plc is already registered by the plugin, and the single analyzer is the plugin's
			// own, so registering either again must throw.
			Assert.Throws<TargetAlreadyRegisteredException>(() => CLIApp.PluginContext.RegisterTargetBuilder("plc", _ => null));
			var analyzer = CLIApp.PluginContext.GetAnalyzers().Single();
			Assert.Throws<AnalyzerAlreadyRegisteredException>(() => CLIApp.PluginContext.RegisterAnalyzer(analyzer));

			var src = Source("src", "main.st", Program + Counter);
			Assert.Equal(0, Stc("-i", src, "-o", Path.Combine(dir, "out"), "-t", "host"));
			Assert.StartsWith("app\nPROGRAM Main", Entry("out/default.app", "host/image.txt"));

			Assert.NotEqual(0, Stc("-i", src, "-t", "other"));
			Assert.Contains("Invalid value 'other'. Allowed values are: plc, host", output.ToString());
		}

		[Fact]
		public void WritesStatistics()
		{
			var statistics = Path.Combine(dir, "s.json");

			// -1 pins the compile to one core, as Cores shows. Lines is 12 because each six-line
			// text ends in a newline. The pattern stops before the elapsed time, which varies.
			Assert.Equal(0, Compile(Source("src", "main.st", Program + Counter), "-1", "--write-statistics-to", statistics));
			Assert.Matches("^{\"Sources\":1,\"Lines\":12,\"Pous\":2,\"Errors\":0,\"Warnings\":0,\"Cores\":1,", File.ReadAllText(statistics));
		}

		[Fact]
		public void RefusesAnUnknownFeature()
		{
			Assert.NotEqual(0, Compile(Source("src", "main.st", Program), "--enable-feature", "Turbo"));
			Assert.Contains("unsupported feature flag: Turbo", output.ToString());
		}

		[Fact]
		public void RefusesAnOutputFolderEqualToTheInput()
		{
			var src = Source("src", "main.st", Program);
			var more = Source("more", "more.st", Program);
			var obj = Source("obj", "obj.st", Program);

			// The trailing slash must still count as the same folder. So must one input among
			// several. Compile(obj) is refused because Stc always passes dir/obj as the object
			// folder. The File.Exists checks confirm that no refused run deleted its inputs.
			Assert.Equal(int.MaxValue, Stc("-i", src + "/", "-o", src, "-t", "plc"));
			Assert.Equal(int.MaxValue, Stc("-i", more, "-i", src, "-o", src, "-t", "plc"));
			Assert.Equal(int.MaxValue, Compile(obj));
			Assert.Contains("Input and Output folder must not be identical.", output.ToString());
			Assert.True(File.Exists(Path.Combine(src, "main.st")));
			Assert.True(File.Exists(Path.Combine(obj, "obj.st")));
		}

		/// <summary>
		/// CreateDirectory does nothing when the folder exists, so repeated calls add files to one
		/// input folder. The full folder path is returned for -i.
		/// </summary>
		private string Source(string folder, string file, string text)
		{
			var path = Directory.CreateDirectory(Path.Combine(dir, folder)).FullName;
			File.WriteAllText(Path.Combine(path, file), text);
			return path;
		}

		/// <summary>
		/// The defaults come first and the caller's arguments follow them, so a test can add
		/// options or further -i folders.
		/// </summary>
		private int Compile(string input, params string[] args) =>
			Stc(new[] { "-i", input, "-t", "plc", "-o", Path.Combine(dir, "out") }.Concat(args).ToArray());

		/// <summary>
		/// Each call builds a new app but shares the static plugin context. The appended
		/// --object-dir sends every run's object files to dir/obj.
		/// </summary>
		private int Stc(params string[] args) =>
			CLIApp.Create(null, new WriterLogger(output), null, () => true).Execute(args.Append("--object-dir").Append(Path.Combine(dir, "obj")).ToArray());

		private string Entry(string package, string entry)
		{
			using var archive = ZipFile.OpenRead(Path.Combine(dir, package));
			return new StreamReader(archive.GetEntry(entry)!.Open()).ReadToEnd();
		}

		/// <summary>
		/// Every level is enabled and scopes are ignored. Each entry becomes "level: message" in
		/// the shared writer.
		/// </summary>
		private sealed class WriterLogger(TextWriter writer) : ILogger
		{
			public IDisposable BeginScope<TState>(TState state) => null;

			public bool IsEnabled(LogLevel logLevel) => true;

			public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter) =>
				writer.WriteLine($"{logLevel}: {formatter(state, exception)}");
		}
	}
}
