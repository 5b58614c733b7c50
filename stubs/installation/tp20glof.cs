// Stand-in für bin\tp20glof.dll der renmeNix-Installation: der Patcher liest nur ihre Dateiversion
// (= renmeNix-Version). Gebaut von stubs/start.sh.
[assembly: System.Reflection.AssemblyFileVersion("12.3.4.0")]
