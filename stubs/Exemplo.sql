Create Table Unidades (CodUnidade int Primary Key, Nome varchar(50));
Create Table Liberacao (CodUnidade int References Unidades (CodUnidade), Chave varchar(50));
Create Table Entidades (CodEntidade int Primary Key, CodUnidade int References Unidades (CodUnidade), Nome varchar(50), Chamado int);
Insert Into Unidades (CodUnidade, Nome) Values (1, 'Matriz'), (2, 'Filial Norte'), (3, 'Filial Sul');
Insert Into Liberacao (CodUnidade, Chave) Values (1, 'CHAVE-1'), (2, 'CHAVE-2');
Insert Into Entidades (CodEntidade, CodUnidade, Nome, Chamado) Values (1, 1, 'Cliente A', Null), (2, 1, 'Cliente A', 100), (3, 2, 'Cliente B', Null);
