/*
 * An Entity Framework 6 migration that adds a required DateAdded column and an optional
 * DateUpdated column, both DateTime, to five TEPI tables, and removes them on rollback. The
 * migrations runner calls Up to apply it and Down to revert it, and Down walks the same tables in
 * the opposite order.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Added_ExtraDateColumns_ForTEPI : DbMigration
    {
        public override void Up()
        {
            // DateAdded is created as NOT NULL while DateUpdated accepts NULL, so a row can hold a
            // creation time before it has ever been updated.
            AddColumn("dbo.TEPIndexClients", "DateAdded", c => c.DateTime(nullable: false));
            AddColumn("dbo.TEPIndexClients", "DateUpdated", c => c.DateTime());
            AddColumn("dbo.TEPIndexContacts", "DateAdded", c => c.DateTime(nullable: false));
            AddColumn("dbo.TEPIndexContacts", "DateUpdated", c => c.DateTime());
            AddColumn("dbo.TEPIPediatricIndexContacts", "DateAdded", c => c.DateTime(nullable: false));
            AddColumn("dbo.TEPIPediatricIndexContacts", "DateUpdated", c => c.DateTime());
            AddColumn("dbo.TEPIPediatricTestOutcomes", "DateAdded", c => c.DateTime(nullable: false));
            AddColumn("dbo.TEPIPediatricTestOutcomes", "DateUpdated", c => c.DateTime());
            AddColumn("dbo.TEPITestOutcomes", "DateAdded", c => c.DateTime(nullable: false));
            AddColumn("dbo.TEPITestOutcomes", "DateUpdated", c => c.DateTime());
        }
        
        /// <summary>
        /// Rolling back removes every date column that Up added.
        /// </summary>
        public override void Down()
        {
            // Tables are visited last-to-first relative to Up, mirroring the apply order.
            DropColumn("dbo.TEPITestOutcomes", "DateUpdated");
            DropColumn("dbo.TEPITestOutcomes", "DateAdded");
            DropColumn("dbo.TEPIPediatricTestOutcomes", "DateUpdated");
            DropColumn("dbo.TEPIPediatricTestOutcomes", "DateAdded");
            DropColumn("dbo.TEPIPediatricIndexContacts", "DateUpdated");
            DropColumn("dbo.TEPIPediatricIndexContacts", "DateAdded");
            DropColumn("dbo.TEPIndexContacts", "DateUpdated");
            DropColumn("dbo.TEPIndexContacts", "DateAdded");
            DropColumn("dbo.TEPIndexClients", "DateUpdated");
            DropColumn("dbo.TEPIndexClients", "DateAdded");
        }
    }
}
