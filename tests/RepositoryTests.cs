/*
 * Checks the repository, service and unit-of-work classes against a new in-memory database for
 * each test, because xUnit builds a new RepositoryTests instance for every test and calls Dispose
 * afterwards. The fixture wires a filtered NoteRepository for soft-deletable notes and an
 * unfiltered BaseRepository for items, both on one context. The tests cover immediate saves and
 * their row counts, filtered and unfiltered reads, soft versus hard removal, connection and
 * disposal, and the identity functions.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Lanvivik.CSharp.Extensions.Models;
using Lanvivik.CSharp.Extensions.Repository;
using Stubs;
using Xunit;

namespace Lanvivik.CSharp.Extensions.Tests
{
    public class Note : ISoftDelete
    {
        public long Id { get; set; }
        public string Text { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    public class Item
    {
        public long Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Item and Gadget share the Items table, and Entity Framework's default Discriminator column
    /// records which class each row holds.
    /// </summary>
    public class Gadget : Item
    {
        public int Size { get; set; }
    }

    public class TestContext : DbContext
    {
        static TestContext()
        {
            Database.SetInitializer<TestContext>(null);
        }

        public TestContext() : base(SqlServerStandIn.Open(), true)
        {
            Database.ExecuteSqlCommand("CREATE TABLE Notes (Id INTEGER PRIMARY KEY AUTOINCREMENT, Text TEXT, IsDeleted INTEGER NOT NULL, UpdatedAt DATETIME NOT NULL)");
            Database.ExecuteSqlCommand("CREATE TABLE Items (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT, Size INTEGER, Discriminator TEXT NOT NULL)");
        }

        public DbSet<Note> Notes { get; set; }
        public DbSet<Item> Items { get; set; }
    }

    public class TestUnitOfWork : BaseUnitOfWork
    {
        public TestUnitOfWork()
        {
            Context = new TestContext();
        }

        public DbContext Db => Context;

        /// <summary>
        /// Raw SQL bypasses the repository filter, so assertions see soft-deleted rows and the real
        /// stored values.
        /// </summary>
        public List<string> Column(string sql)
        {
            return Context.Database.SqlQuery<string>(sql).ToList();
        }
    }

    public class NoteRepository : BaseRepository<Note>
    {
        public NoteRepository(DbContext context) : base(context)
        {
            ApplyFilters(x => !x.IsDeleted);
        }
    }

    public class TestService<T> : AbstractService<T> where T : class
    {
        public TestService(BaseUnitOfWork dbo, AbstractRepository<T> repository)
        {
            Dbo = dbo;
            Repository = repository;
        }

        public override List<KeyValue> GetKeyValues()
        {
            throw new NotImplementedException();
        }
    }

    public class RepositoryTests : IDisposable
    {
        /// <summary>
        /// The field initializer runs before the constructor body, so _dbo.Db is already there when
        /// the repositories are built.
        /// </summary>
        private readonly TestUnitOfWork _dbo = new TestUnitOfWork();
        private readonly NoteRepository _repository;
        private readonly TestService<Note> _notes;
        private readonly TestService<Item> _items;

        public RepositoryTests()
        {
            _repository = new NoteRepository(_dbo.Db);
            _notes = new TestService<Note>(_dbo, _repository);
            // Item has neither a filter nor ISoftDelete, so removing an item deletes its row.
            _items = new TestService<Item>(_dbo, new BaseRepository<Item>(_dbo.Db));
        }

        public void Dispose()
        {
            _dbo.Dispose();
        }

        private void AddNotes(params string[] texts)
        {
            // A text starting with "-" is stored already flagged: AddNotes("b", "a", "-c") gives
            // ids 1 and 2 live and id 3 deleted.
            _notes.AddRange(texts.Select(x => new Note { Text = x, IsDeleted = x.StartsWith("-") }).ToList());
        }

        [Fact]
        public void ServiceWritesSaveAtOnceAndCountRows()
        {
            var first = new Note { Text = "a" };
            Assert.Equal(1, _notes.Add(first));
            Assert.Equal(2, _notes.AddRange(new List<Note> { new Note { Text = "b" }, new Note { Text = "c" } }));
            first.Text = "a2";
            Assert.Equal(1, _notes.Update(first));
            // A note with the default Id 0 is inserted, while the next call, with first.Id,
            // updates the existing row.
            Assert.Equal(1, _notes.AddOrUpdate(new Note { Text = "d" }));
            Assert.Equal(1, _notes.AddOrUpdate(new Note { Id = first.Id, Text = "a3" }));

            int records;
            // The values match the saved row, so nothing is written: the call returns false with
            // zero records, while "a4" changes one row and returns true.
            Assert.False(_notes.AddOrUpdate(new Note { Id = first.Id, Text = "a3" }, out records));
            Assert.Equal(0, records);
            Assert.True(_notes.AddOrUpdate(new Note { Id = first.Id, Text = "a4" }, out records));
            Assert.Equal(1, records);

            Assert.Equal(new[] { "a4", "b", "c", "d" }, _dbo.Column("SELECT Text FROM Notes ORDER BY Id"));
        }

        [Fact]
        public void ReadsHonourFiltersUnlessAskedForAll()
        {
            AddNotes("b", "a", "-c");
            Assert.Equal("a", _notes.Get(2).Text);
            // Id 3 exists but is flagged, so the filter makes Get return null just as it does for
            // the missing id 99.
            Assert.Null(_notes.Get(3));
            Assert.Null(_notes.Get(99));
            Assert.Equal(2, _notes.GetAll().Count);
            Assert.Equal(3, _notes.GetAll(true).Count);
            Assert.Equal("a", Assert.Single(_repository.SearchFor(x => x.Text != "b")).Text);
            Assert.Equal(2, _notes.Count());
            Assert.Equal(1, _notes.Count(x => x.Text == "b"));
            // The sort runs on the filtered set, so the flagged "-c" is left out and "b" comes
            // before "a".
            Assert.Equal(new[] { "b", "a" }, _notes.GetAllDescending(x => x.Text).Select(x => x.Text));
            Assert.Equal(2, _notes.GetAllBindable().Count);
            Assert.Equal(new[] { "a" }, _repository.Where(x => x.Text != "b").Select(x => x.Text).ToList());

            var readOnly = _notes.GetAllReadOnly();
            Assert.Equal(2, readOnly.Count);
            // The read-only list is not tracked by the context, so changes to these objects are
            // not saved.
            Assert.All(readOnly, x => Assert.Equal(EntityState.Detached, _dbo.Db.Entry(x).State));

            _items.AddRange(new List<Item> { new Item { Name = "plain" }, new Gadget { Name = "gadget", Size = 2 } });
            Assert.Equal(2, _items.GetAll().Count);
            // GetAll<Gadget> returns only rows stored as the subclass, while GetAll returns both
            // rows.
            Assert.Equal("gadget", Assert.Single(_items.GetAll<Gadget>()).Name);
        }

        [Fact]
        public void RemovalFlagsSoftDeletableRowsAndDeletesOthers()
        {
            // Taken before any removal, so every UpdatedAt stamped by a soft removal is at least
            // this time.
            var before = DateTime.Now;
            AddNotes("a", "b", "c", "d", "e");
            Assert.Equal(1, _notes.Remove(1));
            // The repository call only marks the change, and the unit of work's SaveChanges writes
            // it and reports one row.
            _repository.Remove(_notes.Get(2));
            Assert.Equal(1, _dbo.SaveChanges());
            Assert.Equal(1, _notes.RemoveRange(new List<Note> { _notes.Get(3) }));
            Assert.Equal(1, _notes.RemoveRange(x => x.Text == "d"));
            // A missing id removes nothing and reports 0 instead of failing.
            Assert.Equal(0, _notes.Remove(99));

            Assert.Equal("e", Assert.Single(_notes.GetAll()).Text);
            // Ids 1 to 4 were each removed by a different path, and each one is only flagged; note
            // 5 stays unflagged.
            Assert.Equal(new[] { "1", "1", "1", "1", "0" }, _dbo.Column("SELECT CAST(IsDeleted AS TEXT) FROM Notes ORDER BY Id"));
            Assert.All(_notes.GetAll(true).Take(4), x => Assert.True(x.UpdatedAt >= before));

            // The second argument forces a real delete even for a soft-deletable type, and it
            // finds id 1 although that row is already flagged.
            Assert.Equal(1, _notes.Remove(1, true));
            Assert.Equal(new[] { "b", "c", "d", "e" }, _dbo.Column("SELECT Text FROM Notes ORDER BY Id"));

            _items.Add(new Item { Name = "plain" });
            Assert.Equal(1, _items.Remove(1));
            Assert.Empty(_dbo.Column("SELECT Name FROM Items"));
        }

        [Fact]
        public void UnitOfWorkGivesConnectionAndDisposesContext()
        {
            var dbo = new TestUnitOfWork();
            Assert.Equal("Data Source=:memory:", dbo.Connection);
            dbo.Dispose();
            // Disposing the unit of work also disposes its context, so any later query throws.
            Assert.Throws<InvalidOperationException>(() => dbo.Db.Set<Note>().ToList());
        }

        [Fact]
        public void IdentityAnswersForTheTable()
        {
            AddNotes("a", "b", "c");
            // Three inserts leave sqlite_sequence at 3, and the step is 1, so the next identity is
            // 3 + 1 = 4, returned as decimals.
            Assert.Equal(3m, _dbo.IDENT_CURRENT("Notes"));
            Assert.Equal(1m, _dbo.IDENT_INCR("Notes"));
            Assert.Equal(4m, _dbo.GetNextIdentity("Notes"));
        }
    }
}
