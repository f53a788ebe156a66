/*
 * InputLineRead hands each input line to a handler that returns a bool; Exit ends input handling.
 */
using System;

namespace GarmeVan.Core.Contracts
{
    public interface IProcessInputHandler
    {
        event Func<string, bool> InputLineRead;

        void Exit();
    }
}
