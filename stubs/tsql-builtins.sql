-- The SQL Server stand-in: the T-SQL built-ins that the DAL's SQL text calls, as PostgreSQL functions.
CREATE OR REPLACE FUNCTION public.isnull(value anycompatible, replacement anycompatible) RETURNS anycompatible
LANGUAGE sql IMMUTABLE AS $$ SELECT coalesce(value, replacement) $$;
