#region Using

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Linq;

#endregion

namespace Dralevio.Data {
    /// <summary>Class that provide extensions for DbParameterFactory</summary>
    public static class DbParameterFactoryExt {
        private static readonly DateTime[] MinSqlTimes;
        private static readonly DateTime[] MaxSqlTimes;

        static DbParameterFactoryExt() {
            IEnumerable<DateTimeKind> kinds = Enum.GetValues(typeof(DateTimeKind)).Cast<DateTimeKind>();
            int kindsCount = (int)kinds.Max() + 1;
            MinSqlTimes = new DateTime[kindsCount];
            MaxSqlTimes = new DateTime[kindsCount];
            foreach(DateTimeKind kind in kinds) {
                MinSqlTimes[(int)kind] = DateTime.SpecifyKind(SqlDateTime.MinValue.Value, kind);
                MaxSqlTimes[(int)kind] = DateTime.SpecifyKind(SqlDateTime.MaxValue.Value, kind);
            }
        }

        /// <summary>
        ///   Retourne la valeur passée en paramètre après avoir vérifié que dateTime est dans la plage de dates valides pour SQL
        /// </summary>
        /// <remarks>
        ///   C#       DateTime entre 1/1/0001 zero heure ET 23:59:59.9999999 le 31/12/9999
        ///   SQLDateTime entre 1/1/1753 zero heure ET 23:59:59.999  le 31/12/9999
        /// </remarks>
        /// <param name="dateTime">Date/Time à tester</param>
        /// <returns>La date/time si elle est valide, ou la date min ou max si elle ne l'est pas.</returns>
        public static DateTime CheckDateTime(this DateTime dateTime) {
            int kind = (int)dateTime.Kind;
            if (dateTime > MaxSqlTimes[kind]) {
                return MaxSqlTimes[kind];
            }

            if (dateTime < MinSqlTimes[kind]) {
                return MinSqlTimes[kind];
            }

            return dateTime;
        }

        /// <summary>
        ///   Retourne la valeur passée en paramètre après avoir vérifié que dateTime est dans la plage de dates valides pour SQL
        /// </summary>
        /// <remarks>
        ///   C#       DateTime entre 1/1/0001 zero heure ET 23:59:59.9999999 le 31/12/9999
        ///   SQLDateTime entre 1/1/1753 zero heure ET 23:59:59.999  le 31/12/9999
        /// </remarks>
        /// <param name="dateTime">Date/Time à tester</param>
        /// <returns>La date/time si elle est valide, ou la date min ou max si elle ne l'est pas.</returns>
        public static DateTime? CheckDateTime(DateTime? dateTime) {
            if(!dateTime.HasValue) {
                return null;
            }

            return CheckDateTime(dateTime.Value);
        }

        /// <summary>Retourne vrai si la valeur en paramètre est nulle ou contient DBNull.Value</summary>
        public static bool IsDbNull(this object value) {
            return value == null || value == DBNull.Value;
        }

        /// <summary>Retourne vrai si value n'est pas nulle et ne contient pas DBNull.Value</summary>
        public static bool IsNotDbNull(this object value) {
            return value != null && value != DBNull.Value;
        }

        /// <summary>Retourn DBNull.Value si value est nulle, value si elle ne l'est pas</summary>
        public static object ToDbNull(this object value) {
            return value ?? DBNull.Value;
        }

        /// <summary>Retourn DBNull.Value si value.HasValue est faux, value.Value si elle ne l'est pas</summary>
        public static object ToDbNull<T>(this T? value) where T : struct {
            if(!value.HasValue) {
                return DBNull.Value;
            }

            return value.Value;
        }

        /// <summary>Permet de créer un paramètre rapidement pour une requête</summary>
        /// <param name="name">name of the parameter</param>
        /// <param name="type">type of the parameter</param>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter CreateParameter(this DbCommand command, string name, DbType type, object value) {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = type;
            parameter.Value = value.ToDbNull();
            return parameter;
        }

        /// <summary>Permet de créer un paramètre rapidement pour une requête</summary>
        /// <param name="type">type of the parameter</param>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter CreateParameter(this DbCommand command, DbType type, object value) {
            DbParameter parameter = command.CreateParameter();
            parameter.DbType = type;
            parameter.Value = value.ToDbNull();
            return parameter;
        }

        /// <summary>Permet de créer un paramètre rapidement pour une requête</summary>
        /// <param name="name">name of the parameter</param>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter CreateParameter(this DbCommand command, string name, bool value) {
            return command.CreateParameter(name, DbType.Boolean, value);
        }

        /// <summary>Permet de créer un paramètre rapidement pour une requête</summary>
        /// <param name="name">name of the parameter</param>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter CreateParameter(this DbCommand command, string name, byte value) {
            return command.CreateParameter(name, DbType.Byte, value);
        }

        /// <summary>Permet de créer un paramètre rapidement pour une requête</summary>
        /// <param name="name">name of the parameter</param>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter CreateParameter(this DbCommand command, string name, short value) {
            return command.CreateParameter(name, DbType.Int16, value);
        }

        /// <summary>Permet de créer un paramètre rapidement pour une requête</summary>
        /// <param name="name">name of the parameter</param>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter CreateParameter(this DbCommand command, string name, int value) {
            return command.CreateParameter(name, DbType.Int32, value);
        }

        /// <summary>Permet de créer un paramètre rapidement pour une requête</summary>
        /// <param name="name">name of the parameter</param>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter CreateParameter(this DbCommand command, string name, long value) {
            return command.CreateParameter(name, DbType.Int64, value);
        }

        /// <summary>Permet de créer un paramètre rapidement pour une requête</summary>
        /// <param name="name">name of the parameter</param>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter CreateParameter(this DbCommand command, string name, string value) {
            return command.CreateParameter(name, DbType.String, value);
        }

        /// <summary>Permet de créer un paramètre rapidement pour une requête</summary>
        /// <param name="name">name of the parameter</param>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter CreateParameter(this DbCommand command, string name, DateTime value) {
            return command.CreateParameter(name, DbType.DateTime, CheckDateTime(value));
        }

        /// <summary>Permet de créer un paramètre rapidement pour une requête</summary>
        /// <param name="name">name of the parameter</param>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter CreateParameter(this DbCommand command, string name, byte[] value) {
            return command.CreateParameter(name, DbType.Binary, value);
        }

        /// <summary>Permet de créer un paramètre rapidement pour une requête</summary>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter CreateParameter(this DbCommand command, bool value) {
            return command.CreateParameter(DbType.Boolean, value);
        }

        /// <summary>Permet de créer un paramètre rapidement pour une requête</summary>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter CreateParameter(this DbCommand command, byte value) {
            return command.CreateParameter(DbType.Byte, value);
        }

        /// <summary>Permet de créer un paramètre rapidement pour une requête</summary>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter CreateParameter(this DbCommand command, short value) {
            return command.CreateParameter(DbType.Int16, value);
        }

        /// <summary>Permet de créer un paramètre rapidement pour une requête</summary>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter CreateParameter(this DbCommand command, int value) {
            return command.CreateParameter(DbType.Int32, value);
        }

        /// <summary>Permet de créer un paramètre rapidement pour une requête</summary>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter CreateParameter(this DbCommand command, long value) {
            return command.CreateParameter(DbType.Int64, value);
        }

        /// <summary>Permet de créer un paramètre rapidement pour une requête</summary>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter CreateParameter(this DbCommand command, string value) {
            return command.CreateParameter(DbType.String, value);
        }

        /// <summary>Permet de créer un paramètre rapidement pour une requête</summary>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter CreateParameter(this DbCommand command, DateTime value) {
            return command.CreateParameter(DbType.DateTime, CheckDateTime(value));
        }

        /// <summary>Permet de créer un paramètre rapidement pour une requête</summary>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter CreateParameter(this DbCommand command, byte[] value) {
            return command.CreateParameter(DbType.Binary, value);
        }

        /// <summary>Permet d'ajouter un paramètre rapidement pour une requête</summary>
        /// <param name="name">name of the parameter</param>
        /// <param name="type">type of the parameter</param>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter AddParameter(this DbCommand command, string name, DbType type, object value) {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = type;
            parameter.Value = value.ToDbNull();
            command.Parameters.Add(parameter);
            return parameter;
        }

        public static DbParameter AddParameterT<T>(this DbCommand command, string name, DbType type, T value) where T : struct {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = type;
            parameter.Value = value;
            command.Parameters.Add(parameter);
            return parameter;
        }

        public static DbParameter AddParameterT<T>(this DbCommand command, string name, DbType type, T? value) where T : struct {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = type;
            parameter.Value = value.ToDbNull();
            command.Parameters.Add(parameter);
            return parameter;
        }

        /// <summary>Permet d'ajouter un paramètre rapidement pour une requête</summary>
        /// <param name="name">name of the parameter</param>
        /// <param name="type">type of the parameter</param>
        /// <param name="direction">Direction of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter AddParameter(this DbCommand command, string name, DbType type, ParameterDirection direction) {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = type;
            parameter.Direction = direction;
            command.Parameters.Add(parameter);
            return parameter;
        }

        /// <summary>Permet d'ajouter un paramètre rapidement pour une requête</summary>
        /// <param name="name">name of the parameter</param>
        /// <param name="type">type of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter AddParameter(this DbCommand command, string name, DbType type) {
            return command.AddParameter(name, type, ParameterDirection.Input);
        }

        /// <summary>Permet d'ajouter un paramètre rapidement pour une requête</summary>
        /// <param name="type">type of the parameter</param>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter AddParameter(this DbCommand command, DbType type, object value) {
            DbParameter parameter = command.CreateParameter();
            parameter.DbType = type;
            parameter.Value = value.ToDbNull();
            command.Parameters.Add(parameter);
            return parameter;
        }

        public static DbParameter AddParameterT<T>(this DbCommand command, DbType type, T value) where T : struct {
            DbParameter parameter = command.CreateParameter();
            parameter.DbType = type;
            parameter.Value = value;
            command.Parameters.Add(parameter);
            return parameter;
        }

        public static DbParameter AddParameterT<T>(this DbCommand command, DbType type, T? value) where T : struct {
            DbParameter parameter = command.CreateParameter();
            parameter.DbType = type;
            parameter.Value = value.ToDbNull();
            command.Parameters.Add(parameter);
            return parameter;
        }

        /// <summary>Permet d'ajouter un paramètre rapidement pour une requête</summary>
        /// <param name="type">type of the parameter</param>
        /// <param name="direction">Direction of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter AddParameter(this DbCommand command, DbType type, ParameterDirection direction) {
            DbParameter parameter = command.CreateParameter();
            parameter.DbType = type;
            parameter.Direction = direction;
            command.Parameters.Add(parameter);
            return parameter;
        }

        /// <summary>Permet d'ajouter un paramètre rapidement pour une requête</summary>
        /// <param name="type">type of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter AddParameter(this DbCommand command, DbType type) {
            return command.AddParameter(type, ParameterDirection.Input);
        }

        /// <summary>Permet d'ajouter un paramètre rapidement pour une requête</summary>
        /// <param name="name">name of the parameter</param>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter AddParameter(this DbCommand command, string name, bool value) {
            return command.AddParameterT(name, DbType.Boolean, value);
        }

        /// <summary>Permet d'ajouter un paramètre rapidement pour une requête</summary>
        /// <param name="name">name of the parameter</param>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter AddParameter(this DbCommand command, string name, bool? value) {
            return command.AddParameterT(name, DbType.Boolean, value);
        }

        /// <summary>Permet d'ajouter un paramètre rapidement pour une requête</summary>
        /// <param name="name">name of the parameter</param>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter AddParameter(this DbCommand command, string name, byte value) {
            return command.AddParameterT(name, DbType.Byte, value);
        }

        /// <summary>Permet d'ajouter un paramètre rapidement pour une requête</summary>
        /// <param name="name">name of the parameter</param>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter AddParameter(this DbCommand command, string name, byte? value) {
            return command.AddParameterT(name, DbType.Byte, value);
        }

        /// <summary>Permet d'ajouter un paramètre rapidement pour une requête</summary>
        /// <param name="name">name of the parameter</param>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter AddParameter(this DbCommand command, string name, short value) {
            return command.AddParameterT(name, DbType.Int16, value);
        }

        /// <summary>Permet d'ajouter un paramètre rapidement pour une requête</summary>
        /// <param name="name">name of the parameter</param>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter AddParameter(this DbCommand command, string name, short? value) {
            return command.AddParameterT(name, DbType.Int16, value);
        }

        /// <summary>Permet d'ajouter un paramètre rapidement pour une requête</summary>
        /// <param name="name">name of the parameter</param>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter AddParameter(this DbCommand command, string name, int value) {
            return command.AddParameterT(name, DbType.Int32, value);
        }

        /// <summary>Permet d'ajouter un paramètre rapidement pour une requête</summary>
        /// <param name="name">name of the parameter</param>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter AddParameter(this DbCommand command, string name, int? value) {
            return command.AddParameterT(name, DbType.Int32, value);
        }

        /// <summary>Permet d'ajouter un paramètre rapidement pour une requête</summary>
        /// <param name="name">name of the parameter</param>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter AddParameter(this DbCommand command, string name, long value) {
            return command.AddParameterT(name, DbType.Int64, value);
        }

        /// <summary>Permet d'ajouter un paramètre rapidement pour une requête</summary>
        /// <param name="name">name of the parameter</param>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter AddParameter(this DbCommand command, string name, long? value) {
            return command.AddParameterT(name, DbType.Int64, value);
        }

        /// <summary>Permet d'ajouter un paramètre rapidement pour une requête</summary>
        /// <param name="name">name of the parameter</param>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter AddParameter(this DbCommand command, string name, string value) {
            return command.AddParameter(name, DbType.String, value);
        }

        /// <summary>Permet d'ajouter un paramètre rapidement pour une requête</summary>
        /// <param name="name">name of the parameter</param>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter AddParameter(this DbCommand command, string name, DateTime value) {
            return command.AddParameterT(name, DbType.DateTime, CheckDateTime(value));
        }

        /// <summary>Permet d'ajouter un paramètre rapidement pour une requête</summary>
        /// <param name="name">name of the parameter</param>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter AddParameter(this DbCommand command, string name, DateTime? value) {
            return command.AddParameterT(name, DbType.DateTime, CheckDateTime(value));
        }

        /// <summary>Permet d'ajouter un paramètre rapidement pour une requête</summary>
        /// <param name="name">name of the parameter</param>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter AddParameter(this DbCommand command, string name, byte[] value) {
            return command.AddParameter(name, DbType.Binary, value);
        }

        /// <summary>Permet d'ajouter un paramètre rapidement pour une requête</summary>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter AddParameter(this DbCommand command, bool value) {
            return command.AddParameterT(DbType.Boolean, value);
        }

        /// <summary>Permet d'ajouter un paramètre rapidement pour une requête</summary>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter AddParameter(this DbCommand command, bool? value) {
            return command.AddParameterT(DbType.Boolean, value);
        }

        /// <summary>Permet d'ajouter un paramètre rapidement pour une requête</summary>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter AddParameter(this DbCommand command, byte value) {
            return command.AddParameterT(DbType.Byte, value);
        }

        /// <summary>Permet d'ajouter un paramètre rapidement pour une requête</summary>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter AddParameter(this DbCommand command, byte? value) {
            return command.AddParameterT(DbType.Byte, value);
        }

        /// <summary>Permet d'ajouter un paramètre rapidement pour une requête</summary>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter AddParameter(this DbCommand command, short value) {
            return command.AddParameterT(DbType.Int16, value);
        }

        /// <summary>Permet d'ajouter un paramètre rapidement pour une requête</summary>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter AddParameter(this DbCommand command, short? value) {
            return command.AddParameterT(DbType.Int16, value);
        }

        /// <summary>Permet d'ajouter un paramètre rapidement pour une requête</summary>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter AddParameter(this DbCommand command, int value) {
            return command.AddParameterT(DbType.Int32, value);
        }

        /// <summary>Permet d'ajouter un paramètre rapidement pour une requête</summary>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter AddParameter(this DbCommand command, int? value) {
            return command.AddParameterT(DbType.Int32, value);
        }

        /// <summary>Permet d'ajouter un paramètre rapidement pour une requête</summary>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter AddParameter(this DbCommand command, long value) {
            return command.AddParameterT(DbType.Int64, value);
        }

        /// <summary>Permet d'ajouter un paramètre rapidement pour une requête</summary>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter AddParameter(this DbCommand command, long? value) {
            return command.AddParameterT(DbType.Int64, value);
        }

        /// <summary>Permet d'ajouter un paramètre rapidement pour une requête</summary>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter AddParameter(this DbCommand command, string value) {
            return command.AddParameter(DbType.String, value);
        }

        /// <summary>Permet d'ajouter un paramètre rapidement pour une requête</summary>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter AddParameter(this DbCommand command, DateTime value) {
            return command.AddParameterT(DbType.DateTime, CheckDateTime(value));
        }

        /// <summary>Permet d'ajouter un paramètre rapidement pour une requête</summary>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter AddParameter(this DbCommand command, DateTime? value) {
            return command.AddParameterT(DbType.DateTime, CheckDateTime(value));
        }

        /// <summary>Permet d'ajouter un paramètre rapidement pour une requête</summary>
        /// <param name="value">value of the parameter</param>
        /// <returns>a new parameter for the command</returns>
        public static DbParameter AddParameter(this DbCommand command, byte[] value) {
            return command.AddParameter(DbType.Binary, value);
        }
    }
}
