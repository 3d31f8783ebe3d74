// 代替 FreeSql 的替身(FreeSql 在本机的 NuGet 上没有):每张表放在内存里,每次修改后整体写入 JSON 数据文件。
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace FreeSql
{
    /// <summary>
    /// 数据库类型,替身只认数据文件
    /// </summary>
    public enum DataType
    {
        Sqlite
    }

    /// <summary>
    /// 数据库对象
    /// </summary>
    public interface IFreeSql
    {
        /// <summary>
        /// 批量新增
        /// </summary>
        Insert<T1> Insert<T1>(IEnumerable<T1> source) where T1 : class;
    }

    /// <summary>
    /// 构建数据库对象
    /// </summary>
    public class FreeSqlBuilder
    {
        private string dataFile;

        /// <summary>
        /// 连接串,读取其中的 Data Source 作为数据文件
        /// </summary>
        public FreeSqlBuilder UseConnectionString(DataType dataType, string connectionString)
        {
            // dataType is ignored here, and only the Data Source value is kept, as the path of a
            // JSON file. FreeSql opens a SQLite database for DataType.Sqlite.
            dataFile = connectionString.Split(';').Select(r => r.Split('=')).First(r => r[0].Trim() == "Data Source")[1].Trim();
            return this;
        }

        public IFreeSql Build()
        {
            return new JsonFreeSql(dataFile);
        }
    }

    /// <summary>
    /// 数据文件里的表
    /// </summary>
    internal class JsonFreeSql : IFreeSql
    {
        private readonly string dataFile;
        private readonly JObject data;
        private readonly Dictionary<Type, IList> tables = new Dictionary<Type, IList>();

        public JsonFreeSql(string dataFile)
        {
            this.dataFile = dataFile;
            data = File.Exists(dataFile) ? JObject.Parse(File.ReadAllText(dataFile)) : new JObject();
        }

        /// <summary>
        /// 取表,第一次从数据文件读出
        /// </summary>
        public List<T1> Table<T1>()
        {
            if (!tables.ContainsKey(typeof(T1)))
            {
                tables[typeof(T1)] = data[typeof(T1).Name]?.ToObject<List<T1>>() ?? new List<T1>();
            }
            return (List<T1>)tables[typeof(T1)];
        }

        /// <summary>
        /// 把所有表写入数据文件
        /// </summary>
        public void Flush()
        {
            foreach (var table in tables)
            {
                data[table.Key.Name] = JArray.FromObject(table.Value);
            }
            File.WriteAllText(dataFile, data.ToString(Formatting.Indented));
        }

        public Insert<T1> Insert<T1>(IEnumerable<T1> source) where T1 : class
        {
            return new Insert<T1>(this, source.ToList());
        }
    }

    /// <summary>
    /// 新增
    /// </summary>
    public class Insert<T1>
    {
        private readonly JsonFreeSql orm;
        private readonly List<T1> rows;

        internal Insert(JsonFreeSql orm, List<T1> rows)
        {
            this.orm = orm;
            this.rows = rows;
        }

        public List<T1> ExecuteInserted()
        {
            orm.Table<T1>().AddRange(rows);
            orm.Flush();
            return rows;
        }
    }
}
