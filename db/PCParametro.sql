CREATE TABLE PCParametro (
   PCParametroID integer PRIMARY KEY,
   PCParametroTipo varchar(40),
   PCParametroAtributo varchar(40),
   PCParametroValor text
);
