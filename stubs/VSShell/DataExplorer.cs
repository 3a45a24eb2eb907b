// Stands in for Visual Studio's Data Explorer (Server Explorer data connections): connections the user defines in the registry.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Microsoft.VisualStudio.Data.Services
{
    [Guid("3a3b1a2e-5f0c-4b0f-8f2e-2a9d6c1e4b71")]
    public interface IVsDataExplorerConnectionManager
    {
        // Connections by label.
        IDictionary<string, IVsDataExplorerConnection> Connections { get; }
    }

    public interface IVsDataExplorerConnection
    {
        IVsDataConnection Connection { get; }
    }

    public interface IVsDataConnection
    {
        // The provider's own connection object (an IDbConnection), not yet opened.
        object GetLockedProviderObject();
    }

    /// <summary>
    /// The connection manager the host serves. The connections are the values of
    /// HKEY_CURRENT_USER\Software\Microsoft\VisualStudio\10.0\DataExplorer\Connections: the value
    /// name is the connection's label, the data a multi-string of two lines, an ADO.NET provider
    /// invariant name (System.Data.SqlClient, System.Data.OracleClient) and the connection string.
    /// The key is read on every request, so edits show at once.
    /// </summary>
    public class DataExplorerConnectionManager : IVsDataExplorerConnectionManager
    {
        private const string ConnectionsKey = @"Software\Microsoft\VisualStudio\10.0\DataExplorer\Connections";

        public IDictionary<string, IVsDataExplorerConnection> Connections
        {
            get
            {
                var connections = new Dictionary<string, IVsDataExplorerConnection>(StringComparer.OrdinalIgnoreCase);
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(ConnectionsKey))
                {
                    if (key == null)
                    {
                        return connections;
                    }
                    foreach (string label in key.GetValueNames())
                    {
                        string[] definition = key.GetValue(label) as string[];
                        if (definition != null && definition.Length == 2 && !string.IsNullOrEmpty(definition[0]))
                        {
                            connections[label] = new ExplorerConnection(new DataConnection(definition[0], definition[1]));
                        }
                    }
                }
                return connections;
            }
        }

        private class ExplorerConnection : IVsDataExplorerConnection
        {
            private readonly IVsDataConnection _connection;

            public ExplorerConnection(IVsDataConnection connection)
            {
                _connection = connection;
            }

            public IVsDataConnection Connection
            {
                get { return _connection; }
            }
        }

        private class DataConnection : IVsDataConnection
        {
            private readonly string _provider;
            private readonly string _connectionString;
            private DbConnection _providerObject;

            public DataConnection(string provider, string connectionString)
            {
                _provider = provider;
                _connectionString = connectionString;
            }

            public object GetLockedProviderObject()
            {
                if (_providerObject == null)
                {
                    _providerObject = DbProviderFactories.GetFactory(_provider).CreateConnection();
                    _providerObject.ConnectionString = _connectionString;
                }
                return _providerObject;
            }
        }
    }
}
