/*
 * Serves as the base for repositories that share one unit of work: a stateful session with an
 * optional read-committed transaction, plus a stateless session from the same factory. Subclasses
 * read through criteria or QueryOver and write through Save or raw HQL and SQL on the stateful
 * session. They then call Commit or Rollback, and finally Dispose, which closes both sessions.
 * SaveBulkEnumerable is the exception: it writes through a separate session with its own
 * transaction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NHibernate;
using NHibernate.Criterion;
using FluentNHibernate.Cfg;
using TopDown.Interfaces;

namespace TopDown.Database
{
    public abstract class NHibernateRepositoryBase : IUnitOfWork, IDisposable
    {
        #region Private Fields

        /// <summary>
        /// Null when no transaction was begun, and null again after Commit or Rollback;
        /// CreateTransaction begins a new one.
        /// </summary>
        private ITransaction _transaction;

        protected readonly ISession Session;
        protected readonly IStatelessSession StatelessSession;

        #endregion

        #region Protected Constructors

        protected NHibernateRepositoryBase(ISessionFactory sessionFactory, bool autoCreateTransaction = true)
        {
            StatelessSession = sessionFactory.OpenStatelessSession();

            Session = sessionFactory.OpenSession();
            // Auto flush writes pending saves before queries that depend on them and at commit, so
            // reads in this session see earlier saves.
            Session.FlushMode = FlushMode.Auto;

            if (autoCreateTransaction)
            {
                // With autoCreateTransaction set to false there is no transaction. Commit then
                // throws NullReferenceException until CreateTransaction has been called.
                _transaction = Session.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);    
            }
        }

        #endregion

        #region Protected Methods

        protected static ISessionFactory BuildSessionFactory(FluentConfiguration configuration)
        {
            return ResultDataSet.ResultRepositoryFactory.BuildSessionFactory(configuration);
        }

        #endregion

        #region Public Methods

        public virtual void CreateTransaction()
        {
            // An existing active transaction is kept, so calling this twice begins only one.
            if(_transaction == null || !_transaction.IsActive)
            {
                _transaction = Session.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
            }
        }

        public void LoadEnum<T>()
        {
            foreach (T value in System.Enum.GetValues(typeof (T)))
            {
                //Must use session, because the stateless session won't be able to delete these results in case of a commit failure.
                Session.Save(new Reference<T>(value));
            }
        }

        #endregion

        #region Protected Methods


        /// <summary>
        /// Builds a criteria query over all mapped T rows, adding the optional filter and sort;
        /// with neither argument it returns every row in no set order.
        /// </summary>
        protected IEnumerable<T> GetEnumerable<T>(Order order = null, ICriterion additionalCriteria = null)
        {
            ICriteria criteria = Session.CreateCriteria(typeof(T));

            if (additionalCriteria != null)
            {
                criteria = criteria.Add(additionalCriteria);
            }

            if (order != null)
            {
                criteria = criteria.AddOrder(order);
            }

            return criteria.List<T>();
        }

        protected IEnumerable<T> GetStatelessEnumerable<T>() where T : class
        {
            return StatelessSession.QueryOver<T>().List();
        }

        protected void Save<T>(params T[] items)
        {
            SaveEnumerable(items);
        }

        protected void SaveEnumerable<T>(IEnumerable<T> values)
        {
            foreach (T value in values)
            {
                Session.Save(value);
            }

        }

        /// <summary>
        /// Saves through a fresh session whose own transaction is committed at once, apart from
        /// this repository's transaction, so a later Rollback here does not undo these rows. Clear
        /// drops the saved objects from that session before it closes.
        /// </summary>
        protected void SaveBulkEnumerable<T>(IEnumerable<T> values)
        {
            using (var newSession = Session.SessionFactory.OpenSession())
            {
                using (var transaction = newSession.BeginTransaction())
                {
                    foreach (T value in values)
                    {
                        newSession.Save(value);
                    }

                    transaction.Commit();
                }

                newSession.Flush();
                newSession.Clear();
            }
        }

        /// <summary>
        /// Runs an HQL update or delete on the stateful session and returns the number of rows
        /// affected.
        /// </summary>
        protected int ExecuteQuery(string query)
        {
            return Session.CreateQuery(query).ExecuteUpdate();
        }

        /// <summary>
        /// Formats with string.Format first, so ("delete from Hit where Id = {0}", 5) gives "delete
        /// from Hit where Id = 5". The arguments go into the text, not into parameters.
        /// </summary>
        protected int ExecuteQuery(string queryFormat, params object[] args)
        {
            return ExecuteQuery(string.Format(queryFormat, args));
        }

        /// <summary>
        /// Same as ExecuteQuery, but the text is native SQL instead of HQL.
        /// </summary>
        protected int ExecuteSqlQuery(string query)
        {
            return Session.CreateSQLQuery(query).ExecuteUpdate();
        }

        protected int ExecuteSqlQuery(string queryFormat, params object[] args)
        {
            return ExecuteSqlQuery(string.Format(queryFormat, args));
        }


        #endregion

        #region Implementation of IUnitOfWork

        public virtual void Commit()
        {
            // When _transaction is null, as after an earlier Commit or Rollback, this throws
            // NullReferenceException instead of the message below.
            if (!_transaction.IsActive)
            {
                throw new InvalidOperationException("Oops! We don't have an active transaction");
            }

            _transaction.Commit();
            _transaction.Dispose();
            _transaction = null;
        }

        /// <summary>
        /// Does nothing when there is no active transaction, so it can safely follow a Commit.
        /// </summary>
        public void Rollback()
        {
            if (_transaction != null && _transaction.IsActive)
            {
                _transaction.Rollback();
                _transaction.Dispose();
                _transaction = null;
            }
        }

        #endregion



        #region Implementation of IDisposable

        /// <summary>
        /// Closes both sessions without committing, so any changes not yet committed are not saved
        /// by this call.
        /// </summary>
        public void Dispose()
        {
            if (Session != null && Session.IsOpen)
            {
                Session.Close();
            }
            if (StatelessSession != null && StatelessSession.IsOpen)
            {
                StatelessSession.Close();
            }
        }

        #endregion
    }
}
