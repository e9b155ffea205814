#!/usr/bin/perl
# snmpd "pass" program: serves the subtree ROOT from a data file of lines "OID TYPE VALUE"
# (TYPE as pass expects: integer, gauge, counter, counter64, timeticks, string, objectid, ipaddress).
# snmpd.conf: pass ROOT /usr/bin/perl pass.pl DATAFILE ROOT   (snmpd appends -g|-n OID)
use strict;
my ($file, $root, $op, $oid) = @ARGV;
sub dotted { my $o = shift; $o =~ s/^\.?/./; $o }
sub key { join '.', map { sprintf '%010d', $_ } grep { length } split /\./, shift }   # sorts in OID order
open my $fh, '<', $file or exit 0;
my @rows;
while (<$fh>) {
    chomp;
    my ($o, $type, $value) = split ' ', $_, 3;
    next unless defined $type && $o =~ /^\.?\d/ && index(dotted($o), dotted($root) . '.') == 0;
    push @rows, [dotted($o), $type, $value, key($o)];
}
my $k = key($oid);
for my $r (sort { $a->[3] cmp $b->[3] } @rows) {
    if ($op eq '-g' ? $r->[3] eq $k : $r->[3] gt $k) { print "$r->[0]\n$r->[1]\n$r->[2]\n"; last }
}
