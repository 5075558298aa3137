/*
 * Entity Framework schema migration that creates a RoutineTaskQueries table linked to RoutineTasks
 * and adds ExternalAuthorizationKey and MonthFactor columns. Down reverses each step.
 */
namespace DataSeeding.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ExternalAuthorizationKey_Column_Added_For_IPS : DbMigration
    {
        public override void Up()
        {
            // Each query row belongs to one routine task, and deleting a task deletes its queries
            // through the cascading foreign key. The index on Name is unique.
            CreateTable(
                "dbo.RoutineTaskQueries",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(maxLength: 250),
                        RoutineTaskId = c.Int(nullable: false),
                        Data = c.String(maxLength: 3000),
                        Notes = c.String(nullable: false, maxLength: 250),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.RoutineTasks", t => t.RoutineTaskId, cascadeDelete: true)
                .Index(t => t.RoutineTaskId)
                .Index(t => t.Name, unique: true);
            
            // The new column is nullable and capped at 100 characters, so existing partners get
            // NULL.
            AddColumn("dbo.ImplementingPartners", "ExternalAuthorizationKey", c => c.String(maxLength: 100));
            AddColumn("dbo.RoutineTasks", "MonthFactor", c => c.Int());
        }
        
        public override void Down()
        {
            // The foreign key and both indexes are dropped before DropTable, which removes the
            // table they belong to last.
            DropForeignKey("dbo.RoutineTaskQueries", "RoutineTaskId", "dbo.RoutineTasks");
            DropIndex("dbo.RoutineTaskQueries", new[] { "Name" });
            DropIndex("dbo.RoutineTaskQueries", new[] { "RoutineTaskId" });
            DropColumn("dbo.RoutineTasks", "MonthFactor");
            DropColumn("dbo.ImplementingPartners", "ExternalAuthorizationKey");
            DropTable("dbo.RoutineTaskQueries");
        }
    }
}
