/*
 * Maps names to actions so code can run a command by name; execute runs the action registered
 * under that name or logs an error.
 */
using System;
using System.Collections.Generic;
using SolbeTec.Core.Utils;

namespace SolbeTec.Plugins {
    public static class Command {
        static Dictionary<string, Action> m_commands = new Dictionary<string, Action>();

        public static void register(string _name, Action _action) {
            // The indexer replaces any earlier action with the same name.
            m_commands[_name] = _action;
        }

        public static void execute(string _name) {
            Action action;
            if (m_commands.TryGetValue(_name, out action)) {
                action();
            } else {
                Log.WriteLine(eLog.Error, "Unknown command: {0}", _name);
            }
        }
    }
}
