/*
 * Declares a fluent request builder: the setters and markers return the request for chaining,
 * while the four HTTP verb methods send it and return nothing.
 */
using Newtonsoft.Json;
using System.Net.Http;
using Elrolix.Data;

namespace Elrolix.API
{
    internal interface IElrolixApiRequest
    {
        IElrolixApiRequest SetToken(string token);
        IElrolixApiRequest SetHeader(string key, string value);

        void Post();
        void Patch();
        void Delete();
        void Get();
        IElrolixApiRequest MarkAsAuth();
        IElrolixApiRequest MarkAsUnsaveable();

        IElrolixApiRequest MarkImportant();
    }
}
