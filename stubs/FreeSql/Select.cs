// 代替 FreeSql 的替身(FreeSql 在本机的 NuGet 上没有):查询用 LINQ 在内存表上执行表达式。
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;

namespace FreeSql
{
    /// <summary>
    /// 查询
    /// </summary>
    public class Select<T1>
    {
        private readonly List<T1> table;
        private IEnumerable<T1> rows;

        internal Select(List<T1> table)
        {
            this.table = table;
            rows = table;
        }

        public Select<T1> Where(Expression<Func<T1, bool>> exp)
        {
            // The expression is compiled and run over the in-memory list here, unlike FreeSql,
            // which translates it to SQL.
            rows = rows.Where(exp.Compile());
            return this;
        }

        public Select<T1> OrderByDescending<TMember>(Expression<Func<T1, TMember>> column)
        {
            rows = rows.OrderByDescending(column.Compile());
            return this;
        }

        /// <summary>
        /// 分页,页码从1开始
        /// </summary>
        public Select<T1> Page(int pageNumber, int pageSize)
        {
            rows = rows.Skip((pageNumber - 1) * pageSize).Take(pageSize);
            return this;
        }

        public long Count()
        {
            return rows.LongCount();
        }

        public T1 First()
        {
            return rows.FirstOrDefault();
        }

        public T1 ToOne()
        {
            return First();
        }

        public List<T1> ToList()
        {
            return rows.ToList();
        }

        public DataTable ToDataTable()
        {
            DataTable dataTable = new DataTable(typeof(T1).Name);
            var properties = typeof(T1).GetProperties();
            foreach (var property in properties)
            {
                dataTable.Columns.Add(property.Name, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType);
            }
            foreach (T1 row in rows)
            {
                dataTable.Rows.Add(properties.Select(r => r.GetValue(row) ?? DBNull.Value).ToArray());
            }
            return dataTable;
        }

        /// <summary>
        /// 删除查询到的行
        /// </summary>
        public Delete<T1> ToDelete()
        {
            return new Delete<T1>(table, ToList());
        }
    }

    /// <summary>
    /// 删除
    /// </summary>
    public class Delete<T1>
    {
        private readonly List<T1> table;
        private readonly List<T1> rows;

        internal Delete(List<T1> table, List<T1> rows)
        {
            this.table = table;
            this.rows = rows;
        }

        public int ExecuteAffrows()
        {
            int affrows = table.RemoveAll(rows.Contains);
            BaseEntity.Orm.Flush();
            return affrows;
        }
    }
}
