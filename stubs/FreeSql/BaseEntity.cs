// 代替 FreeSql 的替身(FreeSql 在本机的 NuGet 上没有):实体基类,增删改查落在 JsonFreeSql 的表上。
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace FreeSql
{
    /// <summary>
    /// 实体基类的初始化
    /// </summary>
    public abstract class BaseEntity
    {
        internal static JsonFreeSql Orm;

        /// <summary>
        /// 初始化,实体的增删改查都使用这个数据库对象
        /// </summary>
        public static void Initialization(IFreeSql fsql, Func<object> resolveUow)
        {
            // resolveUow is ignored here, and fsql must be this stub's JsonFreeSql or the cast
            // throws. FreeSql accepts any IFreeSql and uses resolveUow to find a unit of work.
            Orm = (JsonFreeSql)fsql;
        }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreateTime { get; set; } = DateTime.Now;
    }

    /// <summary>
    /// 带主键的实体基类
    /// </summary>
    public abstract class BaseEntity<TEntity, TKey> : BaseEntity where TEntity : BaseEntity<TEntity, TKey>
    {
        /// <summary>
        /// 主键
        /// </summary>
        public TKey Id { get; set; }

        /// <summary>
        /// 查询
        /// </summary>
        public static Select<TEntity> Select
        {
            get { return new Select<TEntity>(Orm.Table<TEntity>()); }
        }

        /// <summary>
        /// 条件查询
        /// </summary>
        public static Select<TEntity> Where(Expression<Func<TEntity, bool>> exp)
        {
            return Select.Where(exp);
        }

        /// <summary>
        /// 按主键查询,没有时为 null
        /// </summary>
        public static TEntity Find(TKey id)
        {
            return Select.Where(r => EqualityComparer<TKey>.Default.Equals(r.Id, id)).First();
        }

        /// <summary>
        /// 保存,主键不存在时新增
        /// </summary>
        public TEntity Save()
        {
            if (!Update())
            {
                Orm.Table<TEntity>().Add((TEntity)this);
                Orm.Flush();
            }
            return (TEntity)this;
        }

        /// <summary>
        /// 按主键修改
        /// </summary>
        public bool Update()
        {
            List<TEntity> table = Orm.Table<TEntity>();
            int index = table.FindIndex(r => EqualityComparer<TKey>.Default.Equals(r.Id, Id));
            if (index < 0)
            {
                return false;
            }
            table[index] = (TEntity)this;
            Orm.Flush();
            return true;
        }

        /// <summary>
        /// 按主键删除
        /// </summary>
        public bool Delete()
        {
            bool isDeleted = Orm.Table<TEntity>().RemoveAll(r => EqualityComparer<TKey>.Default.Equals(r.Id, Id)) > 0;
            Orm.Flush();
            return isDeleted;
        }
    }
}
