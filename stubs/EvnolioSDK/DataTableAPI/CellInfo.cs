// Stand-in of the Evnolio SDK's cell ("key") types (Evnolio.SDK.DataTableAPI): a cell's metadata is its file {cellId}.json in the local store.
using System;
using System.Collections.Generic;
using System.IO;
using Evnolio.SDK.DataTableAPI.Cells;
using Newtonsoft.Json;

namespace Evnolio.SDK.DataTableAPI
{
    public class CellInfo
    {
        public string CellId { get; set; }
        public ClientMetadata ClientMetadata { get; set; }
        public Metadata Metadata { get; set; }

        /// <summary>A protected key refuses get and set with ForbiddenException (set by hand in the store).</summary>
        [JsonProperty] internal bool Protected { get; set; }
    }

    /// <summary>What the client says about a cell.</summary>
    public class ClientMetadata
    {
        public ClientMetadata()
        {
        }

        public ClientMetadata(string label)
        {
            Label = label;
        }

        public string Label { get; set; }
        public string Description { get; set; }
        public bool Locked { get; set; }
    }
}

namespace Evnolio.SDK.DataTableAPI.Cells
{
    /// <summary>What the service says about a cell: when it was created and its value last written, and by which client.</summary>
    public class Metadata
    {
        public Timestamp Create { get; set; }
        public Timestamp Modify { get; set; }
        public Dictionary<string, string> Client { get; set; }
    }

    public class Timestamp
    {
        public Timestamp(long time)
        {
            Time = time;
        }

        /// <summary>Milliseconds since 1970 (UTC).</summary>
        public long Time { get; set; }

        public DateTime GetDate()
        {
            return DateTimeOffset.FromUnixTimeMilliseconds(Time).LocalDateTime;
        }
    }
}

namespace Evnolio.SDK.DataTableAPI.DatatableTypes
{
    /// <summary>A cell read from the table: its info and its value.</summary>
    public class Cell
    {
        internal Cell(CellInfo info, CellValue value)
        {
            Info = info;
            Value = value;
        }

        public CellInfo Info { get; private set; }
        public CellValue Value { get; private set; }
    }

    public class CellValue
    {
        internal CellValue(byte[] bytes)
        {
            Stream = new MemoryStream(bytes, false);
            StreamLength = bytes.Length;
        }

        public Stream Stream { get; private set; }
        public long StreamLength { get; private set; }
    }
}
