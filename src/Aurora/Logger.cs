using System;

namespace Aurora
{
    /// <summary>
    /// Writes one line a call on the console: time, level, logger name, function and message.
    /// </summary>
    public class Logger
    {
        private readonly string _Name;

        public Logger(string name)
        {
            _Name = name;
        }

        public void FuncI(string message, string function)
        {
            Write("I", message, function);
        }

        public void FuncE(string message, string function)
        {
            Write("E", message, function);
        }

        public void E(string message, string function)
        {
            Write("E", message, function);
        }

        private void Write(string level, string message, string function)
        {
            Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} [{level}] {_Name}.{function} : {message}");
        }
    }
}
