using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NLog;
using SQLite;
using TransportMobileClient.Utils;

namespace TransportMobileClient.Storage
{
	/// <summary>
	/// The only public member is Apply; the rest is the fixed step list, the logger and the step
	/// bodies it calls.
	/// </summary>
	static class Migrations
	{
		/// <summary>
		///     Список миграций базы данных устройства.
		/// </summary>
		static readonly List<Migration> migrations = new()
		{
			new Migration
			{
				// Number is both the run order and the version saved after the step, so numbers
				// must be unique and rise through the list. A new step goes at the end with the
				// next number. A listed step keeps its number, or databases already past it would
				// skip or repeat it.
				Number = 1,
				Name   = "Добавлены начальные таблицы",
				Action = CreateInitialTables
			},
			new Migration
			{
				Number = 2,
				Name   = "Добавлен цвет билету",
				Action = AddColorToTickets
			},
			new Migration
			{
				Number = 3,
				Name   = "Добавлен URL чека в билет",
				Action = AddCheckUrlToTickets
			},
			new Migration
			{
				Number = 4,
				Name   = "Добавлено сохранение номера маршрута",
				Action = AddNumberAndLetterToRoute
			},
			new Migration
			{
				Number = 5,
				Name   = "Добавлены проездные",
				Action = CreatePassTables
			},
			new Migration
			{
				Number = 6,
				Name   = "Добавлен ИД типа проездного в билет",
				Action = AddPassIdToTickets
			},
			new Migration
			{
				Number = 7,
				Name   = "Добавлена таблица истории пополнений",
				Action = CreateReplenishmentsTable
			},
			new Migration
			{
				Number = 8,
				Name   = "Добавлена таблица активных проездных",
				Action = CreateActivePassesTable
			},
			new Migration
			{
				Number = 9,
				Name   = "Добавлен ИД активного проездного в билет",
				Action = AddActivePassIdToTickets
			},
			new Migration
			{
				Number = 10,
				Name   = "Добавлен приоритет и алгоритм в типы проездных",
				Action = AddPriorityAndAlgorithmToPasses
			},
			new Migration
			{
				Number = 11,
				Name   = "Добавлен ожидаемая дата начала действия проездного",
				Action = AddExpectedTicketStartDateTimeToTickets
			},
			new Migration
			{
				Number = 12, Name = "Добавлены поля в тип проездного: IsDelayedActivation, MinutesAfterActivation",
				Action = AddDelayedActionAndMinutesAfterActivationToPass
			},
			new Migration
			{
				Number = 13, Name = "Добавлено поле в тип проездного: MinDevVer", Action = AddMinDevVerToPass
			},
			new Migration
			{
				Number = 14, Name = "Добавлены поля в маршрут: MinDevVer, PayBySbp", Action = AddMinDevVerAndPayBySbpToRoute
			},
			new Migration
			{
				Number = 15, Name = "Добавлены поля в Ticket: IsDirectPayment, DirectPaymentId, GateUrl",
				Action = AddTicketFields_15
			},
			new Migration
			{
				Number = 16, Name = "Добавлено поле в Pass: PayBySbp", Action = AddPayBySbpToPass
			},
			new Migration
			{
				Number = 17, Name = "Добавлены поля в Route: SubTripRequire, SubTripAskOnline",
				Action = AddSubTripPropertiesToRoute
			},
			new Migration
			{
				Number = 18, Name = "Добавлено поле в Route: ParentRouteId", Action = AddParentRouteIdToRoute
			},
			new Migration
			{
				Number = 19, Name = "Добавлено поле в Pass: SubTripRequire", Action = AddSubTripRequireToPass
			},
			new Migration
			{
				Number = 20, Name = "Добавлена таблица ActiveSbpSubscriptions",
				Action = AddActiveSbpSubscriptionsTable
			},
			new Migration
			{
				Number = 21, Name = "Добавлена поле в Pass: ExtendedDescription",
				Action = AddExtendedDesctiptionToPass
			},
			new Migration
			{
				Number = 22, Name = "Добавлены поля в Ticket: InStopNumber, OutStopNumber, IsForwardDirection",
				Action = AddStopNumbersAndDirectionToTicket
			},
		};

		/// <summary>
		///     Проверяет необходимость миграции базы и выполняет дальнейшие действия.
		/// </summary>
		public static Task Apply(SQLiteAsyncConnection connection)
		{
			// RunInTransactionAsync runs the steps on one synchronous connection inside a
			// transaction. If any step throws, sqlite-net rolls back, so tables, columns and the
			// stored version all return to their state before the call, and the exception reaches
			// the caller.
			return connection.RunInTransactionAsync(c => ExecuteMigrations(c, migrations));
		}

		/// <summary>
		///     Выполняет миграции, которые еще не выполнялись.
		/// </summary>
		static void ExecuteMigrations(SQLiteConnection cn, List<Migration> migrations)
		{
			// The version is read once, and every comparison below uses this starting value rather
			// than the number saved after each step; this works because the list rises in order.
			int dbVersion = cn.GetDbVersion();
			foreach(Migration migration in migrations)
			{
				// Example: with a stored version of 3, steps 1 to 3 are skipped, steps 4 through
				// 22 run in order, and the version ends at 22. A database already at 22 runs
				// nothing.
				if(dbVersion < migration.Number)
				{
					Log.Debug($"Миграция БД v{dbVersion} -> v{migration.Number}, {migration.Name}");
					// None of the listed steps sets Sql, so this branch is skipped for all of
					// them; when a step has both, its statements run before its Action.
					if(migration.Sql != null)
					{
						foreach(string migrationSql in migration.Sql)
						{
							cn.Execute(migrationSql);
						}
					}

					migration.Action?.Invoke(cn);

					// Saved after each step inside the same transaction, so the stored version
					// never names a step whose changes are missing.
					cn.SetDbVersion(migration.Number);
				}
			}
		}

		/// <summary>
		///     Логгер.
		/// </summary>
		static readonly ILogger Log = Logs.Get(typeof(Migrations));

		/// <summary>
		///     Информация о выполнении миграции базы.
		/// </summary>
		class Migration
		{
			/// <summary>
			///     Порядковый номер версии миграции базы.
			/// </summary>
			public int Number { get; init; }

			/// <summary>
			///     Наименование этапа миграции.
			/// </summary>
			public string Name { get; init; }

			/// <summary>
			///     SQL-скрипты для выполнения.
			/// </summary>
			public string[] Sql { get; init; }

			/// <summary>
			///     Функция обработки.
			/// </summary>
			public Action<SQLiteConnection> Action { get; init; }
		}

		static bool IsColumnExists(SQLiteConnection cn, string tableName, string columnName)
		{
			return cn.ExecuteScalar<long>("SELECT COUNT(*) FROM pragma_table_info(?) WHERE name = ?",
			                              tableName, columnName) > 0;
		}

		/// <summary>
		/// sqlite-net's CreateTable builds each table from the current model class, so on a fresh
		/// database these tables already hold columns that later steps add. That is why those steps
		/// check for a column before running ALTER TABLE.
		/// </summary>
		static void CreateInitialTables(SQLiteConnection cn)
		{
			cn.CreateTable<Route>();
			cn.CreateTable<KeyValue>();
			cn.CreateTable<Ticket>();
		}

		static void AddColorToTickets(SQLiteConnection cn)
		{
			// Same lookup as IsColumnExists, written inline. ALTER TABLE ADD COLUMN raises an
			// error for a duplicate column, so the step returns early when the column already
			// exists.
			if(cn.ExecuteScalar<long>("SELECT COUNT(*) FROM pragma_table_info(?) WHERE name = ?",
			                          "Tickets", "PictureColorId") > 0)
			{
				return;
			}

			cn.Execute($"ALTER TABLE Tickets ADD COLUMN PictureColorId TEXT DEFAULT NULL");
		}

		static void AddCheckUrlToTickets(SQLiteConnection cn)
		{
			if(cn.ExecuteScalar<long>("SELECT COUNT(*) FROM pragma_table_info(?) WHERE name = ?",
				"Tickets", "CheckUrl") > 0)
			{
				return;
			}

			cn.Execute($"ALTER TABLE Tickets ADD COLUMN CheckUrl TEXT DEFAULT NULL");
		}

		static void AddNumberAndLetterToRoute(SQLiteConnection cn)
		{
			// Both columns must exist before the query below filters on Number and before the
			// UPDATE writes both fields.
			AddNumberToRoutes(cn);
			AddLetterToRoutes(cn);

			// The new Number column defaults to NULL, so this query picks every route stored
			// before this step. On a fresh database the table is empty and the loop does nothing.
			var routes = cn.Query<Route>("SELECT * FROM Routes WHERE Number IS NULL");
			foreach(Route route in routes)
			{
				var parseResult = RouteNameParser.Parse(route.Name);
				// A null result means the name could not be split into a number and a letter; such
				// a route keeps NULL in both columns.
				if(parseResult != null)
				{
					route.Number = parseResult.Value.Number;
					route.Letter = parseResult.Value.Letter;
					// Only the two columns this step adds: the columns of later steps don't exist yet.
					cn.Execute("UPDATE Routes SET Number = ?, Letter = ? WHERE Id = ?", route.Number, route.Letter, route.Id);
				}
			}
		}

		static void AddNumberToRoutes(SQLiteConnection cn)
		{
			if(cn.ExecuteScalar<long>("SELECT COUNT(*) FROM pragma_table_info(?) WHERE name = ?",
			                              "Routes", "Number") > 0)
			{
				return;
			}

			cn.Execute($"ALTER TABLE Routes ADD COLUMN Number INTEGER DEFAULT NULL");
		}

		static void AddLetterToRoutes(SQLiteConnection cn)
		{
			if(cn.ExecuteScalar<long>("SELECT COUNT(*) FROM pragma_table_info(?) WHERE name = ?",
			                              "Routes", "Letter") > 0)
			{
				return;
			}

			cn.Execute($"ALTER TABLE Routes ADD COLUMN Letter TEXT DEFAULT NULL");
		}

		private static void CreatePassTables(SQLiteConnection cn)
		{
			// Creates Passes from the current Pass model, so on databases below version 5 the
			// later Pass column steps find their columns already present and skip them.
			cn.CreateTable<Pass>();
			// Link table between passes and routes; the composite primary key lets each pass-route
			// pair appear only once.
			cn.Execute(@"CREATE TABLE PassRouteLinks (PassId INTEGER NOT NULL,RouteId INTEGER NOT NULL,PRIMARY KEY (PassId, RouteId));");
		}

		static void AddPassIdToTickets(SQLiteConnection cn)
		{
			if(cn.ExecuteScalar<long>("SELECT COUNT(*) FROM pragma_table_info(?) WHERE name = ?",
				"Tickets", "PassId") > 0)
			{
				return;
			}

			cn.Execute($"ALTER TABLE Tickets ADD COLUMN PassId INTEGER DEFAULT NULL");
		}

		static void CreateReplenishmentsTable(SQLiteConnection cn)
		{
			cn.CreateTable<Replenishment>();
		}

		static void CreateActivePassesTable(SQLiteConnection cn)
		{
			cn.CreateTable<ActivePass>();
		}

		static void AddActivePassIdToTickets(SQLiteConnection cn)
		{
			if(cn.ExecuteScalar<long>("SELECT COUNT(*) FROM pragma_table_info(?) WHERE name = ?",
				"Tickets", "ActivePassId") > 0)
			{
				return;
			}

			cn.Execute($"ALTER TABLE Tickets ADD COLUMN ActivePassId INTEGER DEFAULT NULL");
		}

		static void AddPriorityAndAlgorithmToPasses(SQLiteConnection cn)
		{
			// Pass.TableName equals the name in Pass's Table attribute, so the lookup checks the
			// same table that the ALTER statements change.
			if(!IsColumnExists(cn, Pass.TableName, nameof(Pass.Priority)))
			{
				// DEFAULT 0 gives existing rows a value for a column the model marks NotNull.
				// Nullable properties such as PropertiesAlgorithm get DEFAULT NULL instead.
				cn.Execute($"ALTER TABLE Passes ADD COLUMN Priority INTEGER DEFAULT 0");
			}

			if(!IsColumnExists(cn, Pass.TableName, nameof(Pass.PropertiesAlgorithm)))
			{
				cn.Execute($"ALTER TABLE Passes ADD COLUMN PropertiesAlgorithm INTEGER DEFAULT NULL");
			}
		}

		static void AddExpectedTicketStartDateTimeToTickets(SQLiteConnection cn)
		{
			// nameof(Ticket) plus "s" gives "Tickets", the table named in the ALTER statement; the
			// same pattern builds "Routes" for the route steps.
			if(!IsColumnExists(cn, nameof(Ticket) + "s", nameof(Ticket.ExpectedTicketStartDateTime)))
			{
				cn.Execute($"ALTER TABLE Tickets ADD COLUMN ExpectedTicketStartDateTime INTEGER DEFAULT 0");
			}
		}

		static void AddDelayedActionAndMinutesAfterActivationToPass(SQLiteConnection cn)
		{
			if(!IsColumnExists(cn, Pass.TableName, nameof(Pass.IsDelayedActivation)))
			{
				cn.Execute($"ALTER TABLE Passes ADD COLUMN IsDelayedActivation INTEGER DEFAULT 0");
			}

			if(!IsColumnExists(cn, Pass.TableName, nameof(Pass.MinutesAfterActivation)))
			{
				cn.Execute($"ALTER TABLE Passes ADD COLUMN MinutesAfterActivation INTEGER DEFAULT NULL");
			}
		}

		static void AddMinDevVerToPass(SQLiteConnection cn)
		{
			if(!IsColumnExists(cn, Pass.TableName, nameof(Pass.MinDevVer)))
			{
				cn.Execute($"ALTER TABLE Passes ADD COLUMN MinDevVer STRING DEFAULT NULL");
			}
		}

		static void AddMinDevVerAndPayBySbpToRoute(SQLiteConnection cn)
		{
			if(!IsColumnExists(cn, nameof(Route) + "s", nameof(Route.MinDevVer)))
			{
				cn.Execute($"ALTER TABLE Routes ADD COLUMN MinDevVer STRING DEFAULT NULL");
			}

			if(!IsColumnExists(cn, nameof(Route) + "s", nameof(Route.PayBySbp)))
			{
				cn.Execute($"ALTER TABLE Routes ADD COLUMN PayBySbp INTEGER DEFAULT 0");
			}
		}

		/// <summary>
		/// Each of the three columns is checked on its own, so a table that already has some of
		/// them still gets the rest.
		/// </summary>
		static void AddTicketFields_15(SQLiteConnection cn)
		{
			if(!IsColumnExists(cn, nameof(Ticket) + "s", nameof(Ticket.IsDirectPayment)))
			{
				cn.Execute($"ALTER TABLE Tickets ADD COLUMN IsDirectPayment INTEGER DEFAULT 0");
			}

			if(!IsColumnExists(cn, nameof(Ticket) + "s", nameof(Ticket.DirectPaymentId)))
			{
				cn.Execute($"ALTER TABLE Tickets ADD COLUMN DirectPaymentId INTEGER DEFAULT NULL");
			}

			if(!IsColumnExists(cn, nameof(Ticket) + "s", nameof(Ticket.GateUrl)))
			{
				cn.Execute($"ALTER TABLE Tickets ADD COLUMN GateUrl STRING DEFAULT NULL");
			}
		}

		static void AddPayBySbpToPass(SQLiteConnection cn)
		{
			if(!IsColumnExists(cn, Pass.TableName, nameof(Pass.PayBySbp)))
			{
				cn.Execute($"ALTER TABLE Passes ADD COLUMN PayBySbp INTEGER DEFAULT 0");
			}
		}

		static void AddSubTripPropertiesToRoute(SQLiteConnection cn)
		{
			if(!IsColumnExists(cn, nameof(Route) + "s", nameof(Route.SubTripRequire)))
			{
				cn.Execute($"ALTER TABLE Routes ADD COLUMN SubTripRequire INTEGER DEFAULT 0");
			}
			if(!IsColumnExists(cn, nameof(Route) + "s", nameof(Route.SubTripAskOnline)))
			{
				cn.Execute($"ALTER TABLE Routes ADD COLUMN SubTripAskOnline INTEGER DEFAULT 0");
			}
		}

		static void AddParentRouteIdToRoute(SQLiteConnection cn)
		{
			if(!IsColumnExists(cn, nameof(Route) + "s", nameof(Route.ParentRouteId)))
			{
				cn.Execute($"ALTER TABLE Routes ADD COLUMN ParentRouteId INTEGER DEFAULT NULL");
			}
		}

		static void AddSubTripRequireToPass(SQLiteConnection cn)
		{
			if(!IsColumnExists(cn, Pass.TableName, nameof(Pass.SubTripRequire)))
			{
				cn.Execute($"ALTER TABLE Passes ADD COLUMN SubTripRequire INTEGER DEFAULT 0");
			}
		}

		/// <summary>
		/// Like the other CreateTable steps, this builds the table with every column the model
		/// class has now.
		/// </summary>
		static void AddActiveSbpSubscriptionsTable(SQLiteConnection cn)
		{
			cn.CreateTable<ActiveSbpSubscription>();
		}

		static void AddExtendedDesctiptionToPass(SQLiteConnection cn)
		{
			if(!IsColumnExists(cn, Pass.TableName, nameof(Pass.ExtendedDescription)))
			{
				cn.Execute($"ALTER TABLE Passes ADD COLUMN ExtendedDescription STRING DEFAULT NULL");
			}
		}

		static void AddStopNumbersAndDirectionToTicket(SQLiteConnection cn)
		{
			// Existing tickets get NULL in all three new columns, so code reading them must accept
			// a missing stop number and an unknown direction.
			if(!IsColumnExists(cn, nameof(Ticket) + "s", nameof(Ticket.InStopNumber)))
			{
				cn.Execute($"ALTER TABLE Tickets ADD COLUMN InStopNumber INTEGER DEFAULT NULL");
			}

			if(!IsColumnExists(cn, nameof(Ticket) + "s", nameof(Ticket.OutStopNumber)))
			{
				cn.Execute($"ALTER TABLE Tickets ADD COLUMN OutStopNumber INTEGER DEFAULT NULL");
			}
			
			if(!IsColumnExists(cn, nameof(Ticket) + "s", nameof(Ticket.IsForwardDirection)))
			{
				cn.Execute($"ALTER TABLE Tickets ADD COLUMN IsForwardDirection INTEGER DEFAULT NULL");
			}
		}
	}
}
