/*
 * Saves each command-line argument as a note in a new in-memory SQLite database, then lists the
 * notes, title-cases note 1, soft-removes the last note, and prints the notes with and without
 * deleted rows. NotesContext creates the table, NoteRepository hides flagged notes from reads, and
 * NoteService writes through a unit of work that holds the same context. At the end, the remaining
 * notes are wrapped by NotesHandler into a response, serialized to JSON, and read back with
 * Response.Get.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Lanvivik.CSharp.Extensions.Models;
using Lanvivik.CSharp.Extensions.Platform;
using Lanvivik.CSharp.Extensions.Repository;
using Newtonsoft.Json;
using Stubs;

namespace Example
{
    public class Note : ISoftDelete
    {
        public long Id { get; set; }
        public string Text { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    public class NotesContext : DbContext
    {
        static NotesContext()
        {
            // A null initializer stops Entity Framework from creating or checking the schema, so
            // the constructor has to create the Notes table itself.
            Database.SetInitializer<NotesContext>(null);
        }

        /// <summary>
        /// Passing true hands the open connection to the context, so the in-memory database and its
        /// rows last only as long as the context does.
        /// </summary>
        public NotesContext() : base(SqlServerStandIn.Open(), true)
        {
            // AUTOINCREMENT makes SQLite record each table's last id in sqlite_sequence, and the
            // identity queries at the end of Main read that value.
            Database.ExecuteSqlCommand("CREATE TABLE Notes (Id INTEGER PRIMARY KEY AUTOINCREMENT, Text TEXT, IsDeleted INTEGER NOT NULL, UpdatedAt DATETIME NOT NULL)");
        }

        public DbSet<Note> Notes { get; set; }
    }

    public class NotesUnitOfWork : BaseUnitOfWork
    {
        public NotesUnitOfWork(DbContext context)
        {
            Context = context;
        }
    }

    public class NoteRepository : BaseRepository<Note>
    {
        public NoteRepository(DbContext context) : base(context)
        {
            // Reads hide notes whose IsDeleted flag is set; the tests show that GetAll(true) still
            // returns them.
            ApplyFilters(x => !x.IsDeleted);
        }
    }

    public class NoteService : AbstractService<Note>
    {
        public NoteService(BaseUnitOfWork dbo, AbstractRepository<Note> repository)
        {
            Dbo = dbo;
            Repository = repository;
        }

        public override List<KeyValue> GetKeyValues()
        {
            return this.GetAll().Select(x => new KeyValue { Key = (int)x.Id, Value = x.Text }).ToList();
        }
    }

    public class NotesHandler : BaseHandler
    {
        public IResponse List(NoteService notes)
        {
            var list = notes.GetKeyValues();
            // An empty list gives an error response with no data, and the JSON read-back then
            // falls back to an empty list.
            return list.Count == 0 ? Error("no notes left") : Ok(list, list.Count + " notes left");
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: dotnet run --project example -- TEXT [TEXT ...]");
                return;
            }

            var context = new NotesContext();
            // Ids start at 1 in the new database and step by 1, so the note saved from argument n
            // gets id n.
            using (var dbo = new NotesUnitOfWork(context))
            {
                var notes = new NoteService(dbo, new NoteRepository(context));
                foreach (var text in args)
                {
                    Console.WriteLine($"added \"{text}\": {notes.Add(new Note { Text = text })} row");
                }
                Print("listed", notes.GetAll());

                var first = notes.Get(1);
                first.Text = first.Text.ToTitleCase();
                Console.WriteLine($"updated #1 to \"{first.Text}\": {notes.Update(first)} row");
                // For args a b c, this flags note 3 and stamps UpdatedAt instead of deleting the
                // row, so GetAll(true) below still lists it.
                Console.WriteLine($"soft-removed #{args.Length}: {notes.Remove(args.Length)} row");
                Print("GetAll()", notes.GetAll());
                Print("GetAll(true)", notes.GetAll(true));
                // The soft-removed row stays in the table, so with three arguments the answer is 3
                // + 1 = 4.
                Console.WriteLine($"next identity: {dbo.GetNextIdentity("Notes")}");

                var json = JsonConvert.SerializeObject(new NotesHandler().List(notes));
                Console.WriteLine($"response: {json}");
                var response = Response.Get<List<KeyValue>>(json);
                // The error response carries no data, so a null Data falls back to an empty list
                // before joining.
                var data = (List<KeyValue>)response.Data ?? new List<KeyValue>();
                Console.WriteLine($"read back: IsError={response.IsError}, Msg=\"{response.Msg}\", Data=[{string.Join(", ", data)}]");
            }
        }

        private static void Print(string label, List<Note> notes)
        {
            // The "s" format prints UpdatedAt as a sortable date and time, and it is shown only
            // for flagged rows.
            var rows = notes.Select(x => $"#{x.Id} \"{x.Text}\"" + (x.IsDeleted ? $" (deleted {x.UpdatedAt:s})" : ""));
            Console.WriteLine($"{label}: {string.Join(", ", rows)}");
        }
    }
}
